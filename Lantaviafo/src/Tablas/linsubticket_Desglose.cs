/*
 * Maps linsubticket_Desglose, the breakdown rows of a sub-line. Their key adds Tipo_Plato, idGrupo
 * and Orden to the five sub-line key values. One static reader returns the rows of a ticket line
 * narrowed by whichever optional filters are given. The other returns the first row for an exact
 * article, menu reference and dish type. linsubticket updates and deletes these rows through its
 * own lookup, and the kitchen message query in MensajesCocina sums their ImpresoCocina and
 * cantidad columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas{
    [ActiveRecord("linsubticket_Desglose")]
    public class linsubticket_Desglose : ActiveRecordBase<linsubticket_Desglose>
    {
		#region Claves
		[CompositeKey]
		public linsubticket_Desglose.linsubticket_DesglosePk ID { get; set; }
		
		[Serializable]
		public class linsubticket_DesglosePk
		{
			[KeyProperty]
			public int idTicket { get; set; }
			[KeyProperty]
			public int idTPV { get; set; }
			[KeyProperty]
			public int idLinea { get; set; }
			[KeyProperty]
			public int idArticuloGenerico { get; set; }
			[KeyProperty]
			public int ArtRefMenu { get; set; }
			[KeyProperty]
			public int Tipo_Plato { get; set; }
			[KeyProperty]
			public int idGrupo { get; set; }
			[KeyProperty]
			public int Orden { get; set; }

			public override string ToString()
			{ 
				return string.Join(":", new string[]{ "linsubticket_Desglose"
					, idTicket.ToString()
					, idTPV.ToString()
					, idLinea.ToString()
					, idArticuloGenerico.ToString()
					, ArtRefMenu.ToString()
					, Tipo_Plato.ToString()
					, idGrupo.ToString()
				});
			}
			
			#region sobrecarga de operadores
			/// <summary>
			/// Every key property is compared, Orden included. GetHashCode matches that.
			/// </summary>
			public override bool Equals(object obj)
			{ 
				if (obj == this) { return true; }
				if (obj == null || obj.GetType() != this.GetType()) { return false; }
				linsubticket_DesglosePk t = (linsubticket_DesglosePk) obj;
					return idTicket == t.idTicket
					&& idTPV == t.idTPV
					&& idLinea == t.idLinea
					&& idArticuloGenerico == t.idArticuloGenerico
					&& ArtRefMenu == t.ArtRefMenu
					&& Tipo_Plato == t.Tipo_Plato
					&& idGrupo == t.idGrupo
					&& Orden == t.Orden;
			}
			
			/// <summary>
			/// XOR of all eight key values. Equal keys hash alike, and collisions between different
			/// keys are settled by Equals.
			/// </summary>
			public override int GetHashCode()
			{ 
				return idTicket.GetHashCode()
					^ idTPV.GetHashCode()
					^ idLinea.GetHashCode()
					^ idArticuloGenerico.GetHashCode()
					^ ArtRefMenu.GetHashCode()
					^ Tipo_Plato.GetHashCode()
					^ idGrupo.GetHashCode()
					^ Orden.GetHashCode();
			}
			#endregion
		}
		#endregion

        //
        // Métodos estáticos
        //
        #region Métodos estáticos
		
		public static List<linsubticket_Desglose> GetLinSubTicket_Desgloses(int _idLinea, int _idTicket, int _idTPV, int? _idArticuloGenerico = null, int? _artRefMenu = null, int? _tipoPlato = null, int? _idGrupo = null)
		{
            // Each null filter is left out of the WHERE clause, so calling with only line, ticket
            // and TPV returns every breakdown row of that line in database order.
            var sql = "select * from LinSubTicket_Desglose " +
                " where idLinea=" + _idLinea.ToString() +
                " and idTicket=" + _idTicket.ToString() +
                " and idTPV=" + _idTPV.ToString();
            if(_idArticuloGenerico != null)
            {
                sql += " and idArticuloGenerico=" + _idArticuloGenerico.ToString();
            }
            if(_artRefMenu != null)
            {
                sql += " and ArtRefMenu=" + _artRefMenu.ToString();
            }
            if(_tipoPlato != null)
            {
                sql += " and Tipo_Plato=" + _tipoPlato.ToString();
            }
            if(_idGrupo != null)
            {
                sql += " and idGrupo=" + _idGrupo.ToString();
            }
            return AccesoDatos.Query<linsubticket_Desglose>(sql);
		}
		
        /// <summary>
        /// Unlike the list reader, ArtRefMenu and Tipo_Plato are always filtered, and their default
        /// 0 matches only rows stored with 0. Orden is never filtered, so several rows may match.
        /// FirstOrDefault then takes the first in database order, or null if none match.
        /// </summary>
        public static linsubticket_Desglose GetLinSubTicket_Desglose(int _idLinea, int _idTicket, int _idTPV, int _idArticuloGenerico, int _artRefMenu = 0, int _tipoPlato = 0, int? _idGrupo = null)
        {
            var sql = "select * from LinSubTicket_Desglose " +
                " where idLinea=" + _idLinea.ToString() +
                " and idTicket=" + _idTicket.ToString() +
                " and idTPV=" + _idTPV.ToString() +
                " and idArticuloGenerico=" + _idArticuloGenerico.ToString() +
                " and ArtRefMenu=" + _artRefMenu.ToString() +
                " and Tipo_Plato=" + _tipoPlato.ToString();
            if(_idGrupo != null)
            {
                sql += " and idGrupo=" + _idGrupo.ToString();
            }
            return AccesoDatos.Query<linsubticket_Desglose>(sql).FirstOrDefault();
        }
        #endregion

        #region Miembros de Acceso a Datos
		/// <summary>
		/// linsubticket.CambiaCantidad overwrites this with the sub-line's new quantity.
		/// </summary>
		private decimal? _Cantidad;
		[Property(NotNull = false)]
		public decimal? Cantidad
		{
			get
			{
				return _Cantidad;
			}
			set 
			{
				this._Cantidad = value;
			}
		}

		/// <summary>
		/// Summed per kitchen group by the MensajesCocina query. A nonzero sum there turns on a
		/// message's print prefix.
		/// </summary>
		private int? _ImpresoCocina;
		[Property(NotNull = false)]
		public int? ImpresoCocina
		{
			get
			{
				return _ImpresoCocina;
			}
			set 
			{
				this._ImpresoCocina = value;
			}
		}

		private int? _BorradoCocina;
		[Property(NotNull = false)]
		public int? BorradoCocina
		{
			get
			{
				return _BorradoCocina;
			}
			set 
			{
				this._BorradoCocina = value;
			}
		}

		private int? _ServidoCocina;
		[Property(NotNull = false)]
		public int? ServidoCocina
		{
			get
			{
				return _ServidoCocina;
			}
			set 
			{
				this._ServidoCocina = value;
			}
		}

		private int? _marca;
		[Property(NotNull = false)]
		public int? marca
		{
			get
			{
				return _marca;
			}
			set 
			{
				this._marca = value;
			}
		}
		#endregion
    }
}
