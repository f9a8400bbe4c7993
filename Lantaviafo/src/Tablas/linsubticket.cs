/*
 * Maps linsubticket rows, the sub-lines of a ticket line, identified by ticket, TPV, line, generic
 * article and ArtRefMenu. It keeps their breakdown rows in linsubticket_Desglose in step with
 * them. Instance methods find the breakdown rows that share all five key values, copy a new
 * quantity to them before saving the sub-line, and delete them before the sub-line itself. Static
 * methods build SQL from ids to read all sub-lines of a line or one exact sub-line. Every read
 * goes through AccesoDatos.Query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas{
    [ActiveRecord("linsubticket")]
    public class linsubticket : ActiveRecordBase<linsubticket>
    {
		
		#region Claves
		[CompositeKey]
		public linsubticket.linsubticketPk ID { get; set; }
		
		[Serializable]
		public class linsubticketPk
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
			
			public override string ToString()
			{ 
				return string.Join(":", new string[]{ "linsubticket"
					, idTicket.ToString()
					, idTPV.ToString()
					, idLinea.ToString()
					, idArticuloGenerico.ToString()
					, ArtRefMenu.ToString()
				});
			}
			
			#region sobrecarga de operadores
			/// <summary>
			/// Two keys are equal only when all five values match. References are checked first,
			/// then the exact runtime type.
			/// </summary>
			public override bool Equals(object obj)
			{ 
				if (obj == this) { return true; }
				if (obj == null || obj.GetType() != this.GetType()) { return false; }
				linsubticketPk t = (linsubticketPk) obj;
					return idTicket == t.idTicket
					&& idTPV == t.idTPV
					&& idLinea == t.idLinea
					&& idArticuloGenerico == t.idArticuloGenerico
					&& ArtRefMenu == t.ArtRefMenu;
			}
			
			/// <summary>
			/// Equal keys XOR to equal hashes, so the key works in hashed collections. Different
			/// keys may collide, and Equals settles those.
			/// </summary>
			public override int GetHashCode()
			{ 
				return idTicket.GetHashCode()
					^ idTPV.GetHashCode()
					^ idLinea.GetHashCode()
					^ idArticuloGenerico.GetHashCode()
					^ ArtRefMenu.GetHashCode();
			}
			#endregion
		}
		#endregion

		//
		// Métodos comunes
		//
		#region Métodos
        public List<linsubticket_Desglose> GetLinSubTicket_Desglose(int? idGrupo=null)
        {
            // Filters on all five key values of this sub-line, so ID must be set. A given idGrupo
            // limits the rows to that group; null returns every group.
            var sql = "select * from linsubticket_Desglose " +
                " where idLinea=" + ID.idLinea.ToString() +
                " and idTicket=" + ID.idTicket.ToString() +
                " and idTPV=" + ID.idTPV.ToString() +
                " and idArticuloGenerico=" + ID.idArticuloGenerico.ToString() +
                " and ArtRefMenu=" + ID.ArtRefMenu.ToString();
            if(idGrupo != null)
            {
                sql += " and idGrupo = " + idGrupo.ToString();
            }
            return AccesoDatos.Query<linsubticket_Desglose>(sql);
        }

        /// <summary>
        /// Sets the absolute new quantity, not an increment. Each breakdown row is saved one by
        /// one, then the sub-line. Example: a sub-line of 2 with two breakdown rows of 2, called
        /// with 3, leaves all three at 3. If a Save throws partway, the rows saved before it keep
        /// the new value.
        /// </summary>
        public void CambiaCantidad(decimal cantidad)
        {
            foreach (linsubticket_Desglose ld in GetLinSubTicket_Desglose())
            {
                ld.Cantidad = cantidad;
                ld.Save();
            }
            Cantidad = cantidad;
            Save();
        }

        /// <summary>
        /// Breakdown rows are deleted before the sub-line itself. They are found by the sub-line's
        /// key, so deleting the sub-line first would leave them unreachable through this method.
        /// </summary>
        public override void Delete()
        {
            foreach (linsubticket_Desglose ld in GetLinSubTicket_Desglose().ToList())
            {
                ld.Delete();
            }
            base.Delete();
        }

        #endregion
        //
        // Métodos estáticos
        //
        #region Métodos estáticos
		
		public static List<linsubticket> GetLinSubTickets(int _idTPV, int _idTicket, int _idLinea, int? _idArticuloGenerico = null)
		{
            // Returns all sub-lines of one ticket line. A null _idArticuloGenerico means any
            // article. No ORDER BY is given, so rows come back in database order.
            var sql = "select * from linsubticket " +
                " where idLinea=" + _idLinea.ToString() +
                " and idTicket=" + _idTicket.ToString() +
                " and idTPV=" + _idTPV.ToString();
            if(_idArticuloGenerico != null)
            {
                sql += " and idArticuloGenerico=" + _idArticuloGenerico.ToString();
            }
            return AccesoDatos.Query<linsubticket>(sql);
		}
		
        /// <summary>
        /// The parameters run idLinea, idTPV, idTicket, which is a different order from
        /// GetLinSubTickets. Callers must pass them in this order. Returns null when no row
        /// matches.
        /// </summary>
        public static linsubticket GetLinSubTicket(int _idLinea,int _idTPV,int _idTicket,int _idArticuloGenerico, int _artRefMenu)
        {
            var sql = "select * from LinSubTicket " +
                " where idLinea=" + _idLinea.ToString() +
                " and idTicket=" + _idTicket.ToString() +
                " and idTPV=" + _idTPV.ToString() +
                " and idArticuloGenerico=" + _idArticuloGenerico.ToString() +
                " and ArtRefMenu=" + _artRefMenu.ToString();
            return AccesoDatos.Query<linsubticket>(sql).FirstOrDefault();
        }
        #endregion

        #region Miembros de Acceso a Datos
		private decimal? _AumentoPrecio;
		[Property(NotNull = false)]
		public decimal? AumentoPrecio
		{
			get
			{
				return _AumentoPrecio;
			}
			set 
			{
				this._AumentoPrecio = value;
			}
		}

		private decimal? _PrecioSinDto;
		[Property(NotNull = false)]
		public decimal? PrecioSinDto
		{
			get
			{
				return _PrecioSinDto;
			}
			set 
			{
				this._PrecioSinDto = value;
			}
		}

		private int? _TipoArticulo;
		[Property(NotNull = false)]
		public int? TipoArticulo
		{
			get
			{
				return _TipoArticulo;
			}
			set 
			{
				this._TipoArticulo = value;
			}
		}

		private int? _Tipo_Plato;
		[Property(NotNull = false)]
		public int? Tipo_Plato
		{
			get
			{
				return _Tipo_Plato;
			}
			set 
			{
				this._Tipo_Plato = value;
			}
		}

		private int? _Impreso;
		[Property(NotNull = false)]
		public int? Impreso
		{
			get
			{
				return _Impreso;
			}
			set 
			{
				this._Impreso = value;
			}
		}

		private int? _Bocadillo;
		[Property(NotNull = false)]
		public int? Bocadillo
		{
			get
			{
				return _Bocadillo;
			}
			set 
			{
				this._Bocadillo = value;
			}
		}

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

		/// <summary>
		/// CambiaCantidad sets this together with the Cantidad of every breakdown row.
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

		private string _CodBarras;
		[Property(NotNull = false)]
		public string CodBarras
		{
			get
			{
				return _CodBarras;
			}
			set 
			{
				this._CodBarras = value;
			}
		}

		private int? _Formato;
		[Property(NotNull = false)]
		public int? Formato
		{
			get
			{
				return _Formato;
			}
			set 
			{
				this._Formato = value;
			}
		}

		private int? _EsModificador;
		[Property(NotNull = false)]
		public int? EsModificador
		{
			get
			{
				return _EsModificador;
			}
			set 
			{
				this._EsModificador = value;
			}
		}

		private decimal? _AumentoPrecioOriginal;
		[Property(NotNull = false)]
		public decimal? AumentoPrecioOriginal
		{
			get
			{
				return _AumentoPrecioOriginal;
			}
			set 
			{
				this._AumentoPrecioOriginal = value;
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
