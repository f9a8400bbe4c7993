/*
 * Opens a ticket on a table for a handheld device, or resumes the one already open there. It
 * starts from session parameters held by the singleton, resolves the point of sale and room, and
 * checks the table lock. When the central server can be reached, it first brings local open
 * tickets for the table in line with the server. It then follows any active pickup link to another
 * table. Finally it either creates, numbers and saves a new ticket or returns the existing one,
 * refusing if another waiter holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.ActiveRecord;


namespace Lantavia.fo.Tablas
{
    ///<summary>
    ///Clase que mapea la tabla cabticket
    ///</summary>
    public partial class cabticket : ActiveRecordBase<cabticket>
    {

        ///<summary>
        ///Abre un ticket en la mesa especificada para el camarero especificado
        /// y devuelve true si ha sido posible. En caso contrario, devuelve false
        /// y proporciona un mensaje de error.
        ///</summary>
        public static bool AbrirMesa(int mesa, int idCamarero, out cabticket ticket, out string mensaje_usuario, int deviceSerialNumber, bool blnSoloSiEstaAbierta = false, int paxs = 0, string desc_ticket = "", int grupo_tarifas = 0)
        {
            // Both out parameters are set before any early return, so callers always get a defined
            // message and a non-null ticket object, even on failure.
            mensaje_usuario = "";
            ticket = new cabticket();
            ticket.ID = new cabticketPk();
            ticket.idMesa = mesa;
            ticket.idCamarero = idCamarero;
            // A closed session (value 0) stops the call before any database work is done.
            if (LANTAVIASingleton.Instance.Parametros.SesionAbierta == 0)
            {
                mensaje_usuario = "El programa FrontOffice esta apagado. Enciéndalo, por favor";
                return false;
            }
            ticket.idEmpresa = AccesoDatos.ToInt(LANTAVIASingleton.Instance.Parametros.EMPRESA);
            ticket.idRestaurante = AccesoDatos.ToInt(LANTAVIASingleton.Instance.Parametros.RESTAURANTE);
            ticket.Fecha = LANTAVIASingleton.Instance.Parametros.FechaActual;
            ticket.Sesion = LANTAVIASingleton.Instance.Parametros.SesionActual;
            ticket.idFechaReal = DateTime.Now.ToString("yyyyMMdd");
            ticket.idSala = AccesoDatos.ToInt(LANTAVIASingleton.Instance.Parametros.SalaComanderos);
            // The point of sale comes from the device serial number. Zero means the device has no
            // point of sale configured, and opening is refused.
            ticket.idPV = LANTAVIASingleton.Instance.getPuntoVentaComandero(deviceSerialNumber);
            if (ticket.idPV == 0)
            {
                mensaje_usuario = "Debe definir el punto de venta del comandero (Camarero definido como comandero)";
                return false;
            }

            //Comprueba como está en modo "escoger punto de venta" al iniciar
            if (LANTAVIASingleton.Instance.Parametros.OrdermanTodasMesas == "0")
            {
                // In this mode the device's point of sale is replaced by the table's own, and the
                // room is read from tb_pv. A missing row returns the default 0, which is reported
                // as not found.
                ticket.idPV = AccesoDatos.QueryScalar<int>("select idPV from mesas where idMesa = " + ticket.idMesa, 0);
                if (ticket.idPV == 0)
                {
                    mensaje_usuario = "La mesa seleccionada no existe";
                    return false;
                }
                ticket.idSala = AccesoDatos.QueryScalar<int>("select sala from tb_pv where idPV=" + ticket.idPV, 0);

                if (ticket.idSala == 0)
                {
                    mensaje_usuario = "No se encuentra la sala del Punto de Venta seleccionado";
                    return false;
                }
            }

            //En modo "todas las mesas" el punto de venta y la sala se toman de la propia mesa
            else
            {
                // In this branch a single query reads both the point of sale and the room from the
                // table row, and ok is false when no row matches.
                var datosMesa = AccesoDatos.QueryDynamic("select idPV, idSala from mesas where idMesa = " + ticket.idMesa, "");
                if (datosMesa.ok)
                {
                    ticket.idPV = datosMesa.idPV;
                    ticket.idSala = datosMesa.idSala;
                }
                else
                {
                    mensaje_usuario = "La mesa seleccionada no existe";
                    return false;
                }
            }

            // VerifTicketLock writes its own text into mensaje_usuario through the out parameter,
            // so a failure here returns that message unchanged.
            if (!ticket.VerifTicketLock(ticket.idSala, ticket.idMesa, out mensaje_usuario, deviceSerialNumber, idCamarero))
                return false;

            //En esta seccion se comprueba en la central si los tickets abiertos de la mesa estan cerrados
            //o se han movido a otra mesa, para actualizar la copia local

            if (LANTAVIASingleton.Instance.ComCentral(deviceSerialNumber))
            {
                try
                {
                    // Locally, a cerrado value of 0 or 2 counts as an open ticket. This is the
                    // same filter used later to find the existing ticket.
                    var tickets = AccesoDatos.QueryDynamicList("select idTicket,idTPV From cabticket Where idMesa = " + ticket.idMesa + " And idSala=" + ticket.idSala + " and       (cerrado = 0 or cerrado=2) ");
                    foreach (dynamic r in tickets)
                    {
                        // These defaults mean a ticket that is not found on the server is left
                        // untouched locally.
                        r.cerrado = false;
                        r.esta_en_servidor = false;

                        var servidor = AccesoDatos.QueryDynamic("select cerrado, idMesa, idSala from fo_cabticket where idEmpresa=" + LANTAVIASingleton.Instance.Empresa + " and idRestaurante=" + LANTAVIASingleton.Instance.Restaurante + " and idTicket=" + r.idTicket + " and idTPV=" + r.idTPV, AccesoDatos.ConnectionStringBackOffice);
                        if (servidor.ok)
                        {
                            // Any server cerrado value other than 0 or 2 counts as closed. For
                            // example, a server value of 1 sets r.cerrado to true, and the local
                            // row is then marked cerrado=1.
                            r.cerrado = !(servidor.cerrado == 0 || servidor.cerrado == 2);
                            r.mesa = servidor.idMesa;
                            r.sala = servidor.idSala;
                            r.esta_en_servidor = true;
                        }
                        if (r.cerrado)
                            AccesoDatos.ExecuteNonQuery("update cabticket set cerrado=1 where idTicket=" + r.idTicket + " and idTPV=" + r.idTPV);
                        else if (r.esta_en_servidor)
                        {
                            // A ticket the server shows on another table or room is moved locally,
                            // so the search for an open ticket below no longer finds it on this
                            // table.
                            if (r.mesa != ticket.idMesa || r.sala != ticket.idSala)
                                AccesoDatos.ExecuteNonQuery("update cabticket  set idMesa=" + r.mesa + ", " + "    idSala=" + r.sala + " " + " where idTicket=" + r.idTicket + " and idTPV=" + r.idTPV);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are only logged. Opening then continues with whatever local data
                    // exists, even if it was not synchronised.
                    LANTAVIASingleton.Instance._log("Error al comprobar si el ticket estaba cerrado en el servidor: " + ex.Message);
                    
                }
            }

            /* Recogida con la mesa abierta */
            var recogida = AccesoDatos.QueryDynamic("select cbtick.idMesa,cbtick.idSala  From cabticket "+
                " inner join cabticket as cbTick on cabTicket.idunticket=cbtick.idTicket and cabticket.iduntpv=cbtick.idtpv "+
                " where cabticket.idMesa = " + ticket.idMesa + " and cabticket.idSala=" + ticket.idSala + " And Not cabticket.idunticket = 0 And cabticket.iduncerrado Is Null ", "");
            /* mesa abierta con recogida activada */
            if (recogida.ok)
            {
                // If a ticket on this table links through idunticket/iduntpv to another ticket and
                // iduncerrado is null, the table and room switch to the linked ticket's. The
                // search for an existing ticket then looks there instead.
                ticket.idMesa = recogida.idMesa;
                ticket.idSala = recogida.idSala;
            }
            // This waiter id is compared against the lock holder of an existing ticket and passed
            // on to ActualizaMesaComandero.
            int iduser = GetCamareroComandero(deviceSerialNumber);
            // If several open tickets match, only the first one returned is used.
            var existente = AccesoDatos.Query<cabticket>("select cabticket.*From cabticket Where idMesa = " + ticket.idMesa + " And idSala=" + ticket.idSala + " and       (cerrado = 0 or cerrado=2) ", "", false).FirstOrDefault();
            if (existente == null)
            {
                // With blnSoloSiEstaAbierta set, the call can only resume a ticket and never
                // creates one.
                if (blnSoloSiEstaAbierta)
                {
                    mensaje_usuario = "Esta mesa está cerrada";
                    return false;
                }
                // A grupo_tarifas of 0 means the caller gave no tariff group, so BuscaGrupoTarifas
                // fills it in from the point of sale.
                if (grupo_tarifas == 0)
                    ticket.BuscaGrupoTarifas(ticket.idPV.GetValueOrDefault(), out grupo_tarifas);

                decimal descu = ticket.BuscaDescuentosHoras();

                // IVA is 0 only when the group's default tariff has iva equal to "N". Any other
                // value, including no matching row, gives 1.
                if (AccesoDatos.QueryScalar<string>("select tarifas.iva from tarifas " +
                   "   inner join GrupoTarifas on GrupoTarifas.PorDefecto=tarifas.tarifa where GrupoTarifas.Grupo="+grupo_tarifas.ToString())=="N")
                    ticket.IVA = 0;
                else
                    ticket.IVA = 1;

                ticket.Tarifa = grupo_tarifas;
                ticket.ID.idTPV = AccesoDatos.ToInt(LANTAVIASingleton.Instance.Parametros.TPV);
                // The new number is this TPV's highest ticket below 1000000 plus one. For example,
                // a maximum of 457 gives 458. Numbers at or above 1000000 are ignored when finding
                // the maximum.
                ticket.ID.idTicket = AccesoDatos.QueryScalar<int>("select max(idticket) as nroTicket from cabticket " +
                    " where idTPV=" + ticket.ID.idTPV + " and idTicket<1000000") + 1;
                // The ticket is saved first so its number is taken locally before the central
                // server is asked about it.
                ticket.saveTicket(deviceSerialNumber, true);
                int new_ticket = ticket.BuscaTicketServer(ticket.ID.idTicket, deviceSerialNumber);
                // A higher number from the server means the number is already used centrally. The
                // local row is deleted and saved again under the server's number.
                if (new_ticket > ticket.ID.idTicket)
                {
                    // Existe un ticket superior en la central que NO estaba en la copia local,
                    // Debemos eliminar el nuevo ticket y asignarle otro.
                    ticket.Delete();
                    ticket.ID.idTicket = new_ticket;
                    ticket.saveTicket(deviceSerialNumber, true);
                }
                // The remaining fields are filled in only after the number is settled, and the
                // second save uses false instead of true.
                ticket.Cerrado = 0;
                ticket.BasIva3 = LANTAVIASingleton.Instance.Parametros.SubSesion;
                ticket.Hora = DateTime.Now;
                ticket.idCamarero = idCamarero;
                ticket.idCamareroCobro = idCamarero;
                ticket.Paxs = paxs;
                ticket.DescTicket = desc_ticket;

                ticket.idDivisa = LANTAVIASingleton.Instance.Parametros.Divisa;
                ticket.Prueba = 0;
                ticket.idSesionReal = LANTAVIASingleton.Instance.Parametros.SesionActual;
                ticket.idSubSesionReal = LANTAVIASingleton.Instance.Parametros.SubSesion;
                ticket.Dto = descu;
                // Automatic items are added before the final save, so they are stored with the
                // ticket.
                ticket.AnadeArticulosAutomaticos();
                ticket.liberarMesaAlExportar = false;
                ticket.saveTicket(deviceSerialNumber, false);
                ticket.ActualizaMesaRemoto(deviceSerialNumber, idCamarero);
                ticket.ActualizaMesaComandero(iduser, deviceSerialNumber);
                 // The opening is recorded as a mesa_abierta movement carrying the final ticket
                 // number and table.
                 InsertaMovimientoTicket(deviceSerialNumber,
                    tipos_movimientos_ticket.mesa_abierta, ticket.ID.idTPV, ticket.ID.idTicket, ticket.idMesa, 0, idCamarero);

            }
            else
            {
                // A null idCamareroBloq counts as 0, which means the ticket is not locked.
                int cam = existente.idCamareroBloq.GetValueOrDefault(0);
                // For example, with cam 5 and iduser 3 the call is refused. With cam 0 or cam 3
                // the ticket is resumed.
                if (cam != iduser && cam != 0)
                {
                    mensaje_usuario = "La mesa seleccionada está siendo utilizada por el camarero " + cam + " (" + AccesoDatos.QueryScalar<string>("select Descripcion from camareros where idCamarero=" + cam) + ")";

                    // The server check here passes 0 instead of the device serial number.
                    if (LANTAVIASingleton.Instance.ComCentral(0))
                    {
                        var bloqueo = AccesoDatos.QueryDynamic("select cam_bloq.usuario, maecam.Snr from maecam" +
                            " inner join maecam cam_bloq on maecam.empresa=cam_bloq.empresa and " +
                            "                               maecam.restaurante=cam_bloq.restaurante and " +
                            "                               maecam.OrdermanIdCamareroLogueado=cam_bloq.codigo " +
                            "where maecam.empresa=" + LANTAVIASingleton.Instance.Empresa +
                            " and       maecam.restaurante=" + LANTAVIASingleton.Instance.Restaurante +
                            " and       maecam.codigo=" + cam, LANTAVIASingleton.Instance.GetCadenaConexionBackOffice());

                        // The message is made more specific only when the server returns a
                        // logged-in user name.
                        if (bloqueo.ok && bloqueo.usuario != "")
                            mensaje_usuario = "La mesa seleccionada está siendo utilizada en el comandero " + bloqueo.Snr + ", que está usando " + bloqueo.usuario;
                    }
                    return false;
                }
                // The existing ticket replaces the new object, which was never saved on this path
                // and is dropped.
                ticket = existente;
                ticket.ActualizaMesaComandero(iduser, deviceSerialNumber);
            }
            return true;
        }

    }
}
