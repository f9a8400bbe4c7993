/*
 * Maps rows of the GrupoTarifas table through Castle ActiveRecord, with finders and persistence
 * methods inherited from ActiveRecordBase<GrupoTarifas>. Each mapped property only reads and
 * writes its backing field, and the nullable types let columns holding NULL round-trip without a
 * default being substituted.
 */
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    [ActiveRecord("GrupoTarifas")]
    public class GrupoTarifas : ActiveRecordBase<GrupoTarifas>
    {        
        int _Grupo;
        int? _PorDefecto;
        string _Descripcion;
        int? _Escandallo;
        decimal? _IVA;
        string _tipo_tarifa;
        string _aplicar_ofertas;
        public GrupoTarifas() { }

        /// <summary>
        /// Assigned means the caller must set Grupo before saving, because the database does not
        /// generate it.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int Grupo { get { return _Grupo; } set { _Grupo = value; } }
        [Property]
        public int? PorDefecto { get { return _PorDefecto; } set { _PorDefecto = value; } }
        [Property]
        public string Descripcion { get { return _Descripcion; } set { _Descripcion = value; } }
        [Property]
        public int? Escandallo { get { return _Escandallo; } set { _Escandallo = value; } }
        [Property]
        public decimal? IVA { get { return _IVA; } set { _IVA = value; } }
        [Property]
        public string tipo_tarifa { get { return _tipo_tarifa; } set { _tipo_tarifa = value; } }
        [Property]
        public string aplicar_ofertas { get { return _aplicar_ofertas; } set { _aplicar_ofertas = value; } }    
    }
}
