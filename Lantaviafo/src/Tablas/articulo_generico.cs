/*
 * Maps the articulo_generico table to an ActiveRecord entity whose key is assigned, not generated.
 * Its loaders read rows through AccesoDatos.Query on the FrontOffice database, which fills
 * properties by column name without regard to case; a NULL column leaves a nullable property null.
 */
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

        /// <summary>
        /// Artículos de un grupo (tabla desglose), en el orden del desglose.
        /// </summary>
        public static IList<articulo_generico> FindByGrupo(int idGrupo)
        {
            // An article listed more than once in the group's desglose comes back once per row;
            // ties in orden fall back to the article id.
            string sql = "select a.* from articulo_generico a inner join desglose d on d.idArticulo=a.idArticuloGenerico " +
                         "where d.idGrupo=@p0 order by d.orden, a.idArticuloGenerico";
            return AccesoDatos.Query<articulo_generico>(sql, "", true, idGrupo);
        }

        public static IList<articulo_generico> GetArticulosWhere(string where)
        {
            // The where text is appended as it stands, so it must be a complete SQL condition, for
            // example "Subfamilia=5".
            return AccesoDatos.Query<articulo_generico>("select * from articulo_generico where " + where);
        }
    }
}
