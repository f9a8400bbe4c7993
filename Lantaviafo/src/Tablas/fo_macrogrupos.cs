/*
 * Maps the fo_macrogrupos table as an ActiveRecord entity and reads which product groups each
 * macrogroup shows, which macrogroups the current skin uses, and whether it uses any at all. Group
 * lists and the "any macrogroups" answer are kept in static fields for the life of the process,
 * while getMacrogrupos queries every time. Empresa, Restaurante and the skin come from
 * LANTAVIASingleton.
 */
using System;
using System.Collections.Generic;
using Castle.ActiveRecord;
using Lantavia.fo;
using System.Linq;

namespace Lantavia.fo.Tablas {
    /// <summary>
    /// Composite key of empresa, restaurante and macrogroup, held in fo_macrogruposPk.
    /// </summary>
    [ActiveRecord("fo_macrogrupos")]
    public class fo_macrogrupos : ActiveRecordBase<fo_macrogrupos> {
        /// <summary>
        /// Shared by all instances and keyed only by idMacrogrupo, so two macrogroups with the same
        /// number under different empresas or restaurantes would share an entry.
        /// </summary>
        private static Dictionary<int, IList<grupos>> _cache_GruposMacrogrupo = new Dictionary<int, IList<grupos>>();

        [CompositeKey]
        public fo_macrogruposPk ID { get; set; }

        [Property]
        public int? idCamarero { get; set; }

        [Property]
        public int? idSala { get; set; }

        [Property]
        public string Descripcion { get; set; }

        [Property]
        public string Fichero { get; set; }

        [Property]
        public int? Orden { get; set; }

        /// <summary>
        /// Returns this macrogroup's groups, filled from the cache or from one query, and stores
        /// the result on first use.
        /// </summary>
        public IList<grupos> getGrupos() {
            if (_cache_GruposMacrogrupo.ContainsKey(ID.idMacrogrupo)) {
                return _cache_GruposMacrogrupo[ID.idMacrogrupo];
            }

            // Groups prohibited for any point of sale with VaPorMesa=1 are excluded. So are groups
            // with a waiter assigned and child groups (a parent other than 0). The link's own
            // Orden is used when it is set and non-zero; otherwise the group's OrdenGrupos is
            // used, then idGrupo.
            string sql = @"select grupos.* 
                        From fo_macrogrupos_grupos mg
                        inner join grupos on mg.idGrupo=grupos.idGrupo 
                        where mg.idEmpresa={idEmpresa} and mg.idRestaurante={idRestaurante} and mg.idMacrogrupo={idMacrogrupo}
                              AND mg.idGrupo NOT IN ( 
	                                select grupos_prohib.idGrupo from tb_pv
	                                inner join grupos_prohib on tb_pv.idPV=grupos_prohib.idPV
	                                 where tb_pv.VaPorMesa=1
	                                group by grupos_prohib.idGrupo
                              ) AND grupos.idCamarero=0 AND isnull(grupos.idGrupoPadre,0)=0 
                        order by case when isnull(mg.Orden, 0)=0 then grupos.OrdenGrupos else mg.Orden end, grupos.idGrupo";
            sql = sql.Replace("{idEmpresa}", LANTAVIASingleton.Instance.Empresa.ToString());
            sql = sql.Replace("{idRestaurante}", LANTAVIASingleton.Instance.Restaurante.ToString());
            sql = sql.Replace("{idMacrogrupo}", ID.idMacrogrupo.ToString());
            var r = AccesoDatos.Query<grupos>(sql, "");
            if (!_cache_GruposMacrogrupo.ContainsKey(ID.idMacrogrupo)) {
                _cache_GruposMacrogrupo[ID.idMacrogrupo] = r;
            }

            return r;
        }

        /// <summary>
        /// Lists the macrogroups linked to the current skin. The order text is appended to the SQL
        /// as given, and an empty string leaves the rows unsorted.
        /// </summary>
        public static List<fo_macrogrupos> getMacrogrupos(string order = "Orden") {
            string sql = @"select m.*
                        From maefrontoffice_skin_macrogrupos sm
                        inner join fo_macrogrupos m on sm.idEmpresa=m.idEmpresa and sm.idRestaurante=m.idRestaurante and sm.idMacrogrupo=m.idMacrogrupo
                        where sm.idEmpresa={idEmpresa} and sm.idRestaurante={idRestaurante} and sm.idSkin={idSkin}";
            sql = sql.Replace("{idEmpresa}", LANTAVIASingleton.Instance.Empresa.ToString());
            sql = sql.Replace("{idRestaurante}", LANTAVIASingleton.Instance.Restaurante.ToString());
            sql = sql.Replace("{idSkin}", LANTAVIASingleton.Instance.Parametros.idSkin.ToString());
            if (order != "") {
                sql += " order by " + order;
            }
            return AccesoDatos.Query<fo_macrogrupos>(sql, "");
        }

        /// <summary>
        /// verificar_si_hay_macrogrupos stays true until the first count runs. After that,
        /// hay_macrogrupos holds the answer.
        /// </summary>
        private static bool verificar_si_hay_macrogrupos = true;
        private static bool hay_macrogrupos = false;

        public static bool hayMacrogrupos() {
            if (!verificar_si_hay_macrogrupos) {
                return hay_macrogrupos;
            }
            string sql = @"select count(*) 
                        From maefrontoffice_skin_macrogrupos
                        where idEmpresa={idEmpresa} and idRestaurante={idRestaurante} and idSkin={idSkin}";
            sql = sql.Replace("{idEmpresa}", LANTAVIASingleton.Instance.Empresa.ToString());
            sql = sql.Replace("{idRestaurante}", LANTAVIASingleton.Instance.Restaurante.ToString());
            sql = sql.Replace("{idSkin}", LANTAVIASingleton.Instance.Parametros.idSkin.ToString());
            // Any count other than 0 means the skin has macrogroups. The count runs once per
            // process.
            hay_macrogrupos = AccesoDatos.QueryScalar<int>(sql, 0) != 0;
            verificar_si_hay_macrogrupos = false;
            return hay_macrogrupos;
        }

        /// <summary>
        /// Value-equality key with three parts. It is marked Serializable and overrides Equals and
        /// GetHashCode so that NHibernate can compare identities.
        /// </summary>
        [Serializable]
        public class fo_macrogruposPk {
            [KeyProperty]
            public int idEmpresa { get; set; }

            [KeyProperty]
            public int idRestaurante { get; set; }

            [KeyProperty]
            public int idMacrogrupo { get; set; }

            /// <summary>
            /// Produces "empresa:restaurante:macrogrupo", e.g. "1:2:5".
            /// </summary>
            public override string ToString() {
                return string.Join(":", new string[] { idEmpresa.ToString(), idRestaurante.ToString(), idMacrogrupo.ToString() });
            }

            public override bool Equals(object obj) {
                if (ReferenceEquals(obj, this)) {
                    return true;
                }
                // Only an object of exactly the same type can be equal.
                if (obj == null || obj.GetType() != GetType()) {
                    return false;
                }
                var pk = (fo_macrogruposPk)obj;
                return idEmpresa == pk.idEmpresa && idRestaurante == pk.idRestaurante && idMacrogrupo == pk.idMacrogrupo;
            }

            public override int GetHashCode() {
                // The XOR keeps equal keys on equal hashes, though different keys can collide:
                // (1,2,3) and (3,2,1) both give 0.
                return idEmpresa.GetHashCode() ^ idRestaurante.GetHashCode() ^ idMacrogrupo.GetHashCode();
            }
        }
    }
}
