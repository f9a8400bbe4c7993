/*
 * Maps escandallos rows, which link an article to a generic article under a composite key, and
 * serves menu dishes by dish type. The first GetPlatosMenu call loads every row with Mostrar=1
 * whose generic article's TipoCombinado is not 'M', ordered by Posicion and then description, into
 * a static list. Every later call filters that list in memory and never reloads it, so table
 * changes made after the first load are not seen. A filter that takes over 300 ms is logged
 * through LANTAVIASingleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.ActiveRecord;
using System.Diagnostics;

namespace Lantavia.fo.Tablas{
    [ActiveRecord("escandallos")]
    public class escandallos : ActiveRecordBase<escandallos>
    {
        /// <summary>
        /// Shared by all callers and instances. It stays null until the first GetPlatosMenu call
        /// and is not cleared anywhere in this class.
        /// </summary>
        protected static IList<escandallos> _platos_menus;
        #region Claves
        [CompositeKey]
        public escandallos.escandallosPk ID { get; set; }

        /// <summary>
        /// In GetPlatosMenu, idArticulo is matched against the menu article. Example: idArticulo 10
        /// with idArticuloGenerico 42 prints "escandallos:10:42".
        /// </summary>
        [Serializable]
        public class escandallosPk
        {
            [KeyProperty]
            public int idArticulo { get; set; }
            [KeyProperty]
            public int idArticuloGenerico { get; set; }

            public override string ToString()
            {
                return string.Join(":", new string[]{ "escandallos"
                    , idArticulo.ToString()
                    , idArticuloGenerico.ToString()
                });
            }

            #region sobrecarga de operadores
            public override bool Equals(object obj)
            {
                if (obj == this) { return true; }
                if (obj == null || obj.GetType() != this.GetType()) { return false; }
                escandallosPk t = (escandallosPk)obj;
                return idArticulo == t.idArticulo
                && idArticuloGenerico == t.idArticuloGenerico;
            }

            /// <summary>
            /// Equal keys give equal hashes, as Equals requires. With XOR, (1,2) and (2,1) share
            /// hash 3, but Equals still tells them apart.
            /// </summary>
            public override int GetHashCode()
            {
                return idArticulo.GetHashCode()
                    ^ idArticuloGenerico.GetHashCode();
            }
            #endregion
        }
        #endregion
        #region Métodos
        /// <summary>
        /// ActiveRecord's TryFind returns null when no generic article has this id, so callers must
        /// check for null.
        /// </summary>
        public articulo_generico GetArticuloGenerico()
        {
            return articulo_generico.TryFind(this.ID.idArticuloGenerico);
        }
        #endregion
        //
        // Métodos estáticos
        //
        #region Métodos estáticos
        public static IList<escandallos> GetPlatosMenu(int idArticuloMenu, int tipoPlato)
        {
            if (_platos_menus == null)
            {
                // In SQL, NOT applied to a NULL TipoCombinado is unknown, so generic articles with
                // a NULL type are left out of the cache as well as those typed 'M'.
                var _sql =
                "select escandallos.* from escandallos " +
                " inner join articulo_generico on escandallos.idarticulogenerico=articulo_generico.idarticulogenerico " +
                " where not articulo_generico.TipoCombinado='M' " +
                " and escandallos.Mostrar=1 " +
                " order by escandallos.Posicion, articulo_generico.Descripcion";
                _platos_menus = AccesoDatos.Query<escandallos>(_sql);
            }
            // The stopwatch starts after any first load, so only the in-memory filter is timed,
            // never the query.
            var sw = Stopwatch.StartNew();
            // Tipo_Plato is nullable; rows with NULL never equal tipoPlato. Where keeps the cached
            // order, so results stay sorted by Posicion and then description.
            var _ret_val = _platos_menus.Where(x => x.ID.idArticulo == idArticuloMenu && x.Tipo_Plato == tipoPlato).ToList();
            sw.Stop();
            if (sw.ElapsedMilliseconds > 300) LANTAVIASingleton.Instance.Log(sw.Elapsed.ToString() + " - GetPlatosMenu idArticuloMenu:" + idArticuloMenu.ToString() + ", tipoPlato:" + tipoPlato.ToString());
            return _ret_val;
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

		/// <summary>
		/// Compared with the tipoPlato argument of GetPlatosMenu to pick a menu's dishes.
		/// </summary>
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

		private decimal? _AumPrec2;
		[Property(NotNull = false)]
		public decimal? AumPrec2
		{
			get
			{
				return _AumPrec2;
			}
			set 
			{
				this._AumPrec2 = value;
			}
		}

		private int? _Posicion;
		[Property(NotNull = false)]
		public int? Posicion
		{
			get
			{
				return _Posicion;
			}
			set 
			{
				this._Posicion = value;
			}
		}

		private int? _SumarBocadillo;
		[Property(NotNull = false)]
		public int? SumarBocadillo
		{
			get
			{
				return _SumarBocadillo;
			}
			set 
			{
				this._SumarBocadillo = value;
			}
		}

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

		private int? _idFamilia;
		[Property(NotNull = false)]
		public int? idFamilia
		{
			get
			{
				return _idFamilia;
			}
			set 
			{
				this._idFamilia = value;
			}
		}

		/// <summary>
		/// Only rows with value 1 enter the GetPlatosMenu cache.
		/// </summary>
		private int? _Mostrar;
		[Property(NotNull = false)]
		public int? Mostrar
		{
			get
			{
				return _Mostrar;
			}
			set 
			{
				this._Mostrar = value;
			}
		}

		private int? _grupo_comandero;
		[Property(NotNull = false)]
		public int? grupo_comandero
		{
			get
			{
				return _grupo_comandero;
			}
			set 
			{
				this._grupo_comandero = value;
			}
		}
		#endregion
		
    }
}
