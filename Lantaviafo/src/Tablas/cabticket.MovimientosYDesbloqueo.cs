/*
 * Records ticket movements and releases tickets left locked by a handheld device. desbloquearMesas
 * turns the device serial into a lock owner id through GetCamareroComandero. It then loads every
 * open ticket (cerrado 0 or 2) locked by that id, and for each one logs it, sends kitchen printing
 * and unlocks it.
 */
using System;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    public partial class cabticket : ActiveRecordBase<cabticket>
    {
        public static void InsertaMovimientoTicket(int comandero, string tipo_movimiento, int idTPV, int idTicket, int idMesa, int idMesaDestino = 0, int idCamarero =0)
        {
            // Deja constancia de la apertura, el cierre o el cambio de mesa del ticket, con la hora
            AccesoDatos.ExecuteNonQuery("insert into movimientos_ticket (comandero, tipo_movimiento, idTPV, idTicket, idMesa, idMesaDestino, idCamarero, fecha) " +
                "values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", "", comandero, tipo_movimiento, idTPV, idTicket, idMesa, idMesaDestino, idCamarero, DateTime.Now);
        }

        public static void desbloquearMesas(int deviceSerialNumber)
        {

            int camareroComandero = GetCamareroComandero(deviceSerialNumber);
            //Cogemos las mesas que tenga bloqueadas el camarero.
            String stSQL = "select idTPV, idTicket from cabticket where (cerrado=0 or cerrado=2) and idCamareroBloq = "+camareroComandero;
            var tickets = AccesoDatos.QueryDynamicList(stSQL, "");
            foreach (var ticket in tickets)
            {
                string strTrace = "Desbloqueado el ticket "+ticket.idTPV+"-"+ticket.idTicket+" que se había quedado bloqueado por el Orderman "+deviceSerialNumber;
                LANTAVIASingleton.Instance.Log(strTrace);
                var cab = cabticket.Find(ticket.idTPV, ticket.idTicket, false);
                // Kitchen printing is requested while the ticket is still locked, before
                // DesBloquearTicket releases it.
                cab.ImprimirCocina("volviendo_a_mapa_mesas", camareroComandero, deviceSerialNumber);
                cab.DesBloquearTicket(deviceSerialNumber);
                LANTAVIASingleton.Instance.AnadirLog(strTrace, -1);
            }
        }

        private static int GetCamareroComandero(int deviceSerialNumber)
        {
            int comandero = AccesoDatos.QueryScalar<int>("select idCamarero from camareros where comandero='S' and Snr='" + deviceSerialNumber + "'");
            // When the lookup returns 0, the serial itself becomes the owner id, so serial 4512
            // then matches tickets with idCamareroBloq = 4512.
            if (comandero == 0)
                comandero = deviceSerialNumber;
            return comandero;
        }
        
    }
}
