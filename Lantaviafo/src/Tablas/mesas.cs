/*
 * Maps the mesas table, keyed by table and room, and serves table lookups from an array cached on
 * first use. FindAll loads only tables whose idPV has a row in tb_pv, sorted by room, table and
 * description. It then returns the same array on every later call, so table changes made after
 * that are not seen. Find, FindByID and TryFind search that array, not the database.
 */
using System;
using System.Linq;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas{
	[ActiveRecord("mesas")]
	public class mesas : ActiveRecordBase<mesas>
	{
        #region Métodos Estáticos
        /// <summary>
        /// Shared by all callers. It stays null until the first FindAll and is never reset in this
        /// class.
        /// </summary>
        private static mesas[] _mesas;
        public static mesas[] FindAll()
        {
            // The cached array itself is returned, so a change to one of its elements is seen by
            // every caller.
            if(_mesas != null) return _mesas;
            // The inner join leaves out tables with a NULL idPV or an idPV missing from tb_pv.
            // Such tables can never be found by the lookup methods.
            var _sql = "select mesas.* " +
                            "from mesas" +
                            " inner join tb_pv on mesas.idPV=tb_pv.idPV" +
                            " order by mesas.idsala, mesas.idMesa, mesas.descripcion";
            _mesas = AccesoDatos.Query<mesas>(_sql).ToArray();
            return _mesas;
        }
        public static mesas FindByID(int idSala,int idMesa)
        {
            var ID = new mesasPk();
            ID.idSala = idSala;
            ID.idMesa = idMesa;
            return Find(ID);
        }
        public static mesas Find(mesasPk ID)
        {
            // First throws InvalidOperationException when no cached table matches both idMesa and
            // idSala.
            return FindAll().Where(m => m._ID.idMesa == ID.idMesa && m.ID.idSala == ID.idSala).First();
        }
        /// <summary>
        /// Any exception becomes null, including one raised while FindAll loads the cache for the
        /// first time.
        /// </summary>
        public static mesas TryFind(mesasPk ID)
        {
            try
            {
                return Find(ID);
            }
            catch (Exception)
            {
                return null;
            }
        }
        #endregion

        #region Miembros de Acceso a Datos

		private mesasPk _ID;
		[CompositeKey]
		public mesasPk ID
		{
			get
			{
				return _ID;
			}
			set 
			{
				this._ID = value;
			}
		}

		private int _idSala;
		/// <summary>
		/// Insert and update leave this column out. When saving, idSala is written only through
		/// ID.idSala.
		/// </summary>
		[Property(Insert = false, Update = false)]
		public int idSala
		{
			get
			{
				return _idSala;
			}
			set 
			{
				this._idSala = value;
			}
		}

		private string _Descripcion;
		[Property(NotNull = false)]
		public string Descripcion
		{
			get
			{
				return _Descripcion;
			}
			set 
			{
				this._Descripcion = value;
			}
		}

		private int? _idPV;
		[Property(NotNull = false)]
		public int? idPV
		{
			get
			{
				return _idPV;
			}
			set 
			{
				this._idPV = value;
			}
		}

		private int? _capacidad;
		[Property(NotNull = false)]
		public int? capacidad
		{
			get
			{
				return _capacidad;
			}
			set 
			{
				this._capacidad = value;
			}
		}

		private int? _capacidad_max;
		[Property(NotNull = false)]
		public int? capacidad_max
		{
			get
			{
				return _capacidad_max;
			}
			set 
			{
				this._capacidad_max = value;
			}
		}

		private int? _capacidad_min;
		[Property(NotNull = false)]
		public int? capacidad_min
		{
			get
			{
				return _capacidad_min;
			}
			set 
			{
				this._capacidad_min = value;
			}
		}

		private string _TarjProximidad;
		[Property(NotNull = false)]
		public string TarjProximidad
		{
			get
			{
				return _TarjProximidad;
			}
			set 
			{
				this._TarjProximidad = value;
			}
		}

		private string _NoEnviarLineas;
		[Property(NotNull = false)]
		public string NoEnviarLineas
		{
			get
			{
				return _NoEnviarLineas;
			}
			set 
			{
				this._NoEnviarLineas = value;
			}
		}

		private int? _TipoMesas;
		[Property(NotNull = false)]
		public int? TipoMesas
		{
			get
			{
				return _TipoMesas;
			}
			set 
			{
				this._TipoMesas = value;
			}
		}

		private string _observaciones_pie_ticket;
		[Property(NotNull = false)]
		public string observaciones_pie_ticket
		{
			get
			{
				return _observaciones_pie_ticket;
			}
			set 
			{
				this._observaciones_pie_ticket = value;
			}
		}
		#endregion		
		
		#region Claves
		/// <summary>
		/// Example: table 4 in room 2 prints "mesas:4:2", with the table id first.
		/// </summary>
		[Serializable]
		public class mesasPk
		{
            [KeyProperty]
			public int idMesa { get; set; }
            [KeyProperty]
            public int idSala { get; set; }
			
			public override string ToString()
			{ 
				return string.Join(":", new string[]{ "mesas"
                    , idMesa.ToString()
                    , idSala.ToString()
				});
			}
				
			#region sobrecarga de operadores
			public override bool Equals(object obj)
			{ 
				if (obj == this) { return true; }
				if (obj == null || obj.GetType() != this.GetType()) { return false; }
				mesasPk t = (mesasPk) obj;
					return idMesa == t.idMesa
                        && idSala == t.idSala;
			}
			
			/// <summary>
			/// Equal keys hash alike. Table 1 in room 2 and table 2 in room 1 share hash 3, and
			/// Equals separates them.
			/// </summary>
			public override int GetHashCode()
			{ 
				return idMesa.GetHashCode()
                    ^ idSala.GetHashCode();
			}
			#endregion
		}
		#endregion
    }
}
