using System;
using System.Collections.Generic;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    /// <summary>
    /// Líneas enviadas a la pantalla de cocina.
    /// </summary>
    [ActiveRecord("fo_imppantalla")]
    public class fo_imppantalla : ActiveRecordBase<fo_imppantalla>
    {
        [PrimaryKey(PrimaryKeyType.Native)]
        public int id { get; set; }
        [Property]
        public int? Servido { get; set; }
        [Property]
        public DateTime? HoraServido { get; set; }
        [Property]
        public int? idCamareroServido { get; set; }

        public static IList<fo_imppantalla> GetEntidades(int idTPV, int idTicket, string where, string orderBy) { throw new NotImplementedException(); }
    }
}
