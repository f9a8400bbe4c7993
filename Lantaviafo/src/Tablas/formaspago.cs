using System;
using System.Collections.Generic;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    /// <summary>
    /// Forma de pago; importe es lo que se cobra con ella en un cobro, no es una columna.
    /// </summary>
    [ActiveRecord("formaspago")]
    public class formaspago : ActiveRecordBase<formaspago>
    {
        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int idFormaPago { get; set; }
        [Property]
        public string Descripcion { get; set; }

        public decimal importe { get; set; }

        public static IList<formaspago> GetFormasPago(int idFormaPago)
        {
            return AccesoDatos.Query<formaspago>("select idFormaPago, Descripcion from formaspago where idFormaPago=@p0", "", true, idFormaPago);
        }
    }
}
