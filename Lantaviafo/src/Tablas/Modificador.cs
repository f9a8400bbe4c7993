/*
 * Maps the Modificador table to an ActiveRecord entity with a three-int composite key. It loads a
 * subfamily's modifiers through AccesoDatos.Query, which puts the idModificador, idArticulo and
 * idGrupo columns of each row into a new ModificadorPk because ID is not a simple type.
 */
using System;
using System.Collections.Generic;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    [ActiveRecord("Modificador")]
    public class Modificador : ActiveRecordBase<Modificador>
    {
        [CompositeKey]
        public ModificadorPk ID { get; set; }
        [Property]
        public string Descripcion { get; set; }
        [Property]
        public string TextoLibre { get; set; }

        /// <summary>
        /// Modificadores de los artículos de la subfamilia.
        /// </summary>
        public static IList<Modificador> GetModificadoresSubfamilia(int codigoSubfamilia)
        {
            // The join only filters by the article's Subfamilia; m.* returns just modifier
            // columns, ordered by article and then modifier.
            string sql = "select m.* from Modificador m inner join articulo_generico a on a.idArticuloGenerico=m.idArticulo " +
                         "where a.Subfamilia=@p0 order by m.idArticulo, m.idModificador";
            return AccesoDatos.Query<Modificador>(sql, "", true, codigoSubfamilia);
        }

        [Serializable]
        public class ModificadorPk
        {
            [KeyProperty]
            public int idModificador { get; set; }
            [KeyProperty]
            public int idArticulo { get; set; }
            [KeyProperty]
            public int idGrupo { get; set; }
            public override bool Equals(object obj)
            {
                ModificadorPk e = obj as ModificadorPk;
                return e != null && idModificador == e.idModificador && idArticulo == e.idArticulo && idGrupo == e.idGrupo;
            }
            /// <summary>
            /// Equal keys give equal hashes; the XOR mixes fields symmetrically, so (1,2,3) and
            /// (2,1,3) both hash to 0.
            /// </summary>
            public override int GetHashCode()
            {
                return idModificador.GetHashCode() ^ idArticulo.GetHashCode() ^ idGrupo.GetHashCode();
            }
        }
    }
}
