/*
 * Maps the desglose table, keyed by the pair idGrupo and idArticulo through the nested desglosePk
 * class, with optional orden and ScanCode columns.
 */
using System;
using System.Linq;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    [ActiveRecord("desglose")]
    public class desglose : ActiveRecordBase<desglose>
    {        
        int? _orden;
        int? _ScanCode;
        /// <summary>
        /// A composite key under ActiveRecord depends on the Equals and GetHashCode overrides that
        /// the key class provides.
        /// </summary>
        [CompositeKey]
        public desglosePk ID { get; set; }
        [Property]
        public int? orden { get { return _orden; } set { _orden = value; } }
        [Property]
        public int? ScanCode { get { return _ScanCode; } set { _ScanCode = value; } }

        [Serializable]
        public class desglosePk
        {
            [KeyProperty]
            public int idGrupo { get; set; }
            [KeyProperty]
            public int idArticulo { get; set; }
            public override string ToString()
            {
                // For example, idGrupo 3 and idArticulo 10 give "3:10".
                string[] Keys = { idGrupo.ToString(), idArticulo.ToString() };
                return string.Join(":", Keys);
            }
            public override bool Equals(object obj)
            {
                //Check for null and compare run-time types.
                if ((obj == null) || !this.GetType().Equals(obj.GetType()))
                {
                    // A subclass instance never equals this key, because the runtime types must
                    // match.
                    return false;
                }
                else
                {
                    desglosePk e = (desglosePk)obj;
                    return
                        (idGrupo == e.idGrupo) &&
                        (idArticulo == e.idArticulo);
                }
            }
            public override int GetHashCode()
            {
                // For example, 3 ^ 10 = 9. Swapping the two values gives the same hash, but Equals
                // still tells the keys apart.
                return idGrupo.GetHashCode() ^ idArticulo.GetHashCode();
            }
        }
    }
}
