/*
 * Maps the LimiteMenus table, whose rows are keyed by the pair idArticulo and idTipoPlato through
 * the nested LimiteMenusPk class. Each row holds optional minimum and maximum article counts plus
 * the Automatico text column.
 */
using System;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    [ActiveRecord("LimiteMenus")]
    public class LimiteMenus : ActiveRecordBase<LimiteMenus>
    {
        int? _MinArticulos;
        int? _MaxArticulos;
        string _Automatico;
        /// <summary>
        /// NHibernate, which ActiveRecord runs on, needs a composite key class to override Equals
        /// and GetHashCode, as LimiteMenusPk does below.
        /// </summary>
        [CompositeKey]
        public LimiteMenusPk ID { get; set; }
        [Property]
        public int? MinArticulos { get { return _MinArticulos; } set { _MinArticulos = value; } }
        [Property]
        public int? MaxArticulos { get { return _MaxArticulos; } set { _MaxArticulos = value; } }
        [Property]
        public string Automatico { get { return _Automatico; } set { _Automatico = value; } }

        [Serializable]
        public class LimiteMenusPk
        {
            [KeyProperty]
            public int idArticulo { get; set; }
            [KeyProperty]
            public int idTipoPlato { get; set; }
            public override string ToString()
            {
                // For example, idArticulo 5 and idTipoPlato 2 give "LimiteMenus:5:2".
                string[] Keys = { "LimiteMenus", idArticulo.ToString(), idTipoPlato.ToString() };
                return string.Join(":", Keys);
            }
            public override bool Equals(object obj)
            {
                //Check for null and compare run-time types.
                if ((obj == null) || !this.GetType().Equals(obj.GetType()))
                {
                    // A subclass instance is also rejected here, because the runtime types must
                    // match exactly.
                    return false;
                }
                else
                {
                    LimiteMenusPk e = (LimiteMenusPk)obj;
                    return
                        (idArticulo == e.idArticulo) &&
                        (idTipoPlato == e.idTipoPlato);
                }
            }
            public override int GetHashCode()
            {
                // Ints hash to their own value, so 5 and 2 give 5 ^ 2 = 7. Equal keys always get
                // equal hashes, as Equals requires.
                return idArticulo.GetHashCode() ^ idTipoPlato.GetHashCode();
            }
        }
    }
}
