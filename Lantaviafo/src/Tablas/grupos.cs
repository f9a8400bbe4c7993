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

        /// <summary>
        /// Lo que cuelga de un grupo: sus artículos (desglose) y después sus subgrupos (idGrupoPadre).
        /// idGrupoPadre 0 es un grupo de primer nivel, no un hijo del grupo 0.
        /// </summary>
        public static IList<object> getElementosGrupo(int idGrupo)
        {
            var elementos = new List<object>(articulo_generico.FindByGrupo(idGrupo));
            if (idGrupo != 0)
                elementos.AddRange(AccesoDatos.Query<grupos>("select * from grupos where idGrupoPadre=@p0 order by OrdenGrupos, idGrupo", "", true, idGrupo));
            return elementos;
        }
    }
}
