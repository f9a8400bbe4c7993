using System;
using System.Collections.Generic;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    [ActiveRecord("grupos")]
    public class grupos : ActiveRecordBase<grupos>
    {
        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int idGrupo { get; set; }
        [Property]
        public string Descripcion { get; set; }
        [Property]
        public int? idCamarero { get; set; }
        [Property]
        public int? idGrupoPadre { get; set; }
        [Property]
        public int? OrdenGrupos { get; set; }

        public static IList<object> getElementosGrupo(int idGrupo) { throw new NotImplementedException(); }
    }
}
