using System;
using System.Collections.Generic;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    /// <summary>
    /// Formatos de venta de cada artículo; la clave es el par de formato y artículo.
    /// </summary>
    [ActiveRecord("formatos")]
    public class formatos : ActiveRecordBase<formatos>
    {
        [CompositeKey]
        public formatosPk ID { get; set; }
        [Property]
        public string Descripcion { get; set; }
        [Property]
        public string FormatoDefecto { get; set; }
        [Property]
        public string PuedeCombinarse { get; set; }

        public static IList<formatos> getFormatosArticulo(int idArticulo)
        {
            // Ordered by idFormato, so the first row is the lowest format id, which need not be
            // the default format.
            return AccesoDatos.Query<formatos>("select * from formatos where idArticulo=@p0 order by idFormato", "", true, idArticulo);
        }

        [Serializable]
        public class formatosPk
        {
            [KeyProperty]
            public int idFormato { get; set; }
            [KeyProperty]
            public int idArticulo { get; set; }
            public override bool Equals(object obj)
            {
                // Uses "as", so an instance of a derived class can still compare equal to this
                // key.
                formatosPk e = obj as formatosPk;
                return e != null && idFormato == e.idFormato && idArticulo == e.idArticulo;
            }
            public override int GetHashCode()
            {
                // XOR: format 1 of article 2 and format 2 of article 1 get the same hash.
                return idFormato.GetHashCode() ^ idArticulo.GetHashCode();
            }
        }
    }
}
