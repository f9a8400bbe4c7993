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

        public static IList<Modificador> GetModificadoresSubfamilia(int codigoSubfamilia) { throw new NotImplementedException(); }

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
            public override int GetHashCode()
            {
                return idModificador.GetHashCode() ^ idArticulo.GetHashCode() ^ idGrupo.GetHashCode();
            }
        }
    }
}
