using System;
using System.Collections.Generic;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    [ActiveRecord("articulo_generico")]
    public class articulo_generico : ActiveRecordBase<articulo_generico>
    {
        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int idArticuloGenerico { get; set; }
        [Property]
        public string Descripcion { get; set; }
        [Property]
        public string TipoCombinado { get; set; }
        [Property]
        public int? Tipo_Plato { get; set; }
        [Property]
        public decimal? IVA { get; set; }
        [Property]
        public int? idArticuloPadre { get; set; }
        [Property]
        public string Tipo_Articulo { get; set; }
        [Property]
        public string Imagen { get; set; }
        [Property]
        public string ObligatorioModificador { get; set; }
        [Property]
        public int? SolPrecio { get; set; }
        [Property]
        public int? Minimo { get; set; }
        [Property]
        public int? Subfamilia { get; set; }

        public static IList<articulo_generico> FindByGrupo(int idGrupo) { throw new NotImplementedException(); }
        public static IList<articulo_generico> GetArticulosWhere(string where) { throw new NotImplementedException(); }
    }
}
