using System;
using System.Collections.Generic;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    /// <summary>
    /// Líneas enviadas a la pantalla de cocina: la copia del FrontOffice, que se guarda con
    /// ActiveRecord en su base de datos; la del servidor central se actualiza con SQL.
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

        /// <summary>
        /// Líneas del ticket que cumplen el filtro (SQL del FrontOffice), en el orden pedido.
        /// </summary>
        public static IList<fo_imppantalla> GetEntidades(int idTPV, int idTicket, string where, string orderBy)
        {
            string sql = "select * from fo_imppantalla where idTPV=@p0 and idTicket=@p1";
            if (where != "") sql += " and (" + where + ")";
            if (orderBy != "") sql += " order by " + orderBy;
            return AccesoDatos.Query<fo_imppantalla>(sql, "", true, idTPV, idTicket);
        }
    }
}
