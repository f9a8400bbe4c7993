/*
 * Adds the payment method codes, numbered 1 to 4, to the partial cabticket class.
 */
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    public partial class cabticket : ActiveRecordBase<cabticket>
    {
        public enum enumMetodosPago
        {
            Junto = 1,
            PartesIguales = 2,
            Separado = 3,
            DATAFONO = 4
        }
    }
}
