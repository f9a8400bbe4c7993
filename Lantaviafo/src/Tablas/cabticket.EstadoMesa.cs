/*
 * Extends cabticket with checks and updates for whether a table is occupied. They work against a
 * local database and, when ComCentral returns true for the device, also against a back-office
 * database reached through AccesoDatos.ConnectionStringBackOffice. EstaMesaOcupada looks first at
 * local open tickets, then at open fo_cabticket rows for the table, and runs lock checks before
 * importing matching tickets through ImportarTicket. ActualizaMesaComandero and
 * ActualizaMesaRemoto record which waiter and device hold a ticket, locally and in maemes. The
 * other methods add automatic articles, ask the VB6 bridge for a ticket number and look up a
 * discount by time of day.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Castle.ActiveRecord;
using System.Reflection;

namespace Lantavia.fo.Tablas
{
    public partial class cabticket : ActiveRecordBase<cabticket>
    {

        /// <summary>
        /// Returns true when the table counts as occupied and false when it is free. It throws with
        /// a message when another waiter holds the table or VerifTicketLock fails. A local open
        /// ticket usually settles the answer as true; the exception is when the back office reports
        /// that ticket as cerrado 1, in which case it is reimported and the back-office search
        /// below still runs.
        /// </summary>
        public static bool EstaMesaOcupada(int mesa, int sala, int deviceSerialNumber)
        {
            // Local tickets with cerrado 0 or 2 count as open, and only the first match is used.
            IEnumerable<cabticket> lstCabticket = AccesoDatos.Query<cabticket>("select cabticket.*" +
                                                    "From cabticket Where idMesa = " + mesa.ToString() +
                                                     " And idSala=" + sala.ToString() +
                                                     " and (cerrado = 0 or cerrado=2) ");
            var ticketAbierto = lstCabticket.FirstOrDefault();
            if (ticketAbierto != null)
            {
                if (LANTAVIASingleton.Instance.ComCentral(deviceSerialNumber))
                {
                    // Reads the back-office close state of the same ticket, matched by company,
                    // restaurant, idTPV and idTicket.
                    var cerrado = AccesoDatos.QueryDynamic("select cerrado from fo_cabticket " +
                                                             " where idEmpresa=" + LANTAVIASingleton.Instance.Empresa +
                                                             " and idRestaurante=" + LANTAVIASingleton.Instance.Restaurante +
                                                             " and idTPV=" + ticketAbierto.ID.idTPV +
                                                             " and idTicket=" + ticketAbierto.ID.idTicket, AccesoDatos.ConnectionStringBackOffice);
                    // If the back-office query fails, the local open ticket decides and the table
                    // is reported occupied.
                    if (!cerrado.ok)
                    {
                        return true;
                    }
                    // A back-office value of 1 while the local copy is still open means the local
                    // ticket is out of date. After the lock checks it is reimported, and control
                    // goes on to the central search instead of returning.
                    if (cerrado.cerrado == 1)
                    {
                        //Aquí se entra para comprobar que el ticket no ha sido hecho por cualquier teclado remoto. Se chequea la propiedad IDCamareroBLOQ.
                        //Las propiedades iniciales son IDCamareroBloq = Null y HoraSeleccion Vacía. Se modifican cuandos se hace la asignación de camarero mediante el clik del botón de camareros, y si
                        //la asignación se hace desde el servidor de comanda individual a través del mismo botón camareros.
                        if (ticketAbierto.idCamareroBloq.GetValueOrDefault(0) != 0)
                        {
                            // A non-zero idCamareroBloq stops the import, and the waiter's
                            // description is looked up for the message.
                            throw new Exception("Esta mesa está bloqueada por el camarero " + AccesoDatos.QueryScalar<String>("select Descripcion from camareros where idCamarero=" + ticketAbierto.idCamareroBloq.GetValueOrDefault(0), null));
                        }

                        String strError = "";
                        //Verificamos que no este bloqueado
                        if (new cabticket().VerifTicketLock(sala, mesa, out strError, deviceSerialNumber, 0) == false)
                        {
                            throw new Exception(strError);
                        }
                        ticketAbierto.ImportarTicket(ticketAbierto.ID.idTPV, ticketAbierto.ID.idTicket, deviceSerialNumber);
                    }
                    else
                    {
                        // Any other back-office state keeps the table occupied.
                        return true;
                    }
                }
                else
                {
                    // Without a central link, the local open ticket alone decides.
                    return true;
                }
            }

            // Reached when no local open ticket exists, or after an out-of-date one was
            // reimported.
            if (LANTAVIASingleton.Instance.ComCentral(deviceSerialNumber))
            {
                //Comprueba si está ocupada en el central
                //En este punto se debe de importar el ticket. Primero n el local y después en el remoto.
                //Tiene que importar el ticket remoto détro del local
                string strError="";
                if (new cabticket().VerifTicketLock(sala, mesa, out strError, deviceSerialNumber, 0) == false)
                {
                    throw new Exception(strError);
                }
                // Finds back-office tickets still open (Cerrado 0 or 2) whose company, restaurant,
                // room and table match a maemes row for this table.
                IEnumerable<dynamic> fo_cabticketList = AccesoDatos.QueryDynamicList("SELECT fo_cabticket.idTPV, fo_cabticket.idTicket " +
                                                                                        "FROM fo_cabticket " +
                                                                                          "INNER JOIN maemes ON maemes.empresa=fo_cabticket.idEmpresa AND maemes.restaurante=fo_cabticket.idRestaurante AND maemes.sala=fo_cabticket.idSala AND maemes.mesa=fo_cabticket.idMesa " +
                                                                                        "WHERE " +
                                                                                          "fo_cabticket.idEmpresa=" + LANTAVIASingleton.Instance.Empresa +
                                                                                          " AND fo_cabticket.idRestaurante=" + LANTAVIASingleton.Instance.Restaurante +
                                                                                          " AND maemes.sala = " + sala +
                                                                                          " AND maemes.mesa = " + mesa +
                                                                                          " AND fo_cabticket.Cerrado in (0,2) ", AccesoDatos.ConnectionStringBackOffice);
                // No open back-office ticket means the table is free.
                if (fo_cabticketList.Count()==0)
                { //No está ocupada
                    return false;
                }
                else
                {
                    // Each open back-office ticket is checked and imported in turn. A lock on a
                    // later ticket throws after earlier ones have already been imported.
                    foreach (var item in fo_cabticketList)
                    {
                        // The lock is read from the local cabticket row with the same idTPV and
                        // idTicket, with 0 passed as the fallback, so a ticket with no local row
                        // is treated as unlocked.
                        int idCamareroBloq = AccesoDatos.QueryScalar<int>("select cabticket.idCamareroBloq " +
                                                                    "From cabticket Where idTPV=" + item.idTPV +
                                                                    " and idTicket=" + item.idTicket  //Este ticket es que veo desde CENTRAL SERVER
                                                                    , 0);
                        //Verificar que no esté bloqueado por otro comanda individual.
                        if (idCamareroBloq != 0)
                        {
                            throw new Exception("Esta mesa está bloqueada por el camarero " + AccesoDatos.QueryScalar<String>("select Descripcion from camareros where idCamarero=" + idCamareroBloq, null));
                        }

                        new cabticket().ImportarTicket(item.idTPV, item.idTicket, deviceSerialNumber);
                    }
                    // Reached only when every open back-office ticket has been imported without a
                    // lock.
                    return true;
                }
            }
            else
            {
                return false;//La mesa está libre
            }



        }

        /// <summary>
        /// Marks this ticket as taken by camareroComandero. It writes the waiter and the current
        /// time to the local row and mirrors both on this instance. With a central link it also
        /// stamps HoraSeleccion in fo_cabticket.
        /// </summary>
        public void ActualizaMesaComandero(int camareroComandero, int deviceSerialNumber)
        {//Actualiza la mesa cuando un camarero coge la mesa desde el botón camarero. PONE EL CAMARERO COGE EL TICKET.

            AccesoDatos.ExecuteNonQuery("update cabticket set idCamareroBloq=" + camareroComandero +
                                        ", HoraSeleccion='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") +
                                        "' " +
                                        " where idTPV=" + this.ID.idTPV +
                                        " and idTicket=" + this.ID.idTicket, "");
            idCamareroBloq = camareroComandero;
            HoraSeleccion = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            if (LANTAVIASingleton.Instance.ComCentral(deviceSerialNumber))
            {
                try
                {
                    // Back-office failures are only logged, so the local lock stays in place even
                    // when the central timestamp is not written.
                    AccesoDatos.ExecuteNonQuery("update fo_cabticket set HoraSeleccion='" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "'" +
                                                " where idTicket=" + this.ID.idTicket + " and idTPV=" + this.ID.idTPV +
                                                "      and idEmpresa=" + LANTAVIASingleton.Instance.Parametros.EMPRESA +
                                                "      and idRestaurante=" + LANTAVIASingleton.Instance.Parametros.RESTAURANTE, AccesoDatos.ConnectionStringBackOffice);
                }
                catch (Exception ex)
                {
                    LANTAVIASingleton.Instance._log("Error al grabar la hora del ticket: " + ex.Message);
                }
            }
        }


        /// <summary>
        /// Writes to the back-office maemes row for this table which ticket, device and waiter hold
        /// it. It returns at once when there is no central link.
        /// </summary>
        public void ActualizaMesaRemoto(int deviceSerialNumber, Int32 idCamarero)
        {
            // idTPVlock is 0 while the ticket has no idTicket or idTPV. Otherwise it is the TPV
            // parameter converted by ToInt with 0 as the fallback. The same value goes into both
            // idTPVlock and idUltTPV.
            int idTPVlock;
            //Verificar si es automático
            if (LANTAVIASingleton.Instance.ComCentral(deviceSerialNumber) == false) return;
            //Cojemos el idTPV
            if (this.ID.idTicket == 0 || this.ID.idTPV == 0)
                idTPVlock = 0;
            else
                idTPVlock = AccesoDatos.ToInt(LANTAVIASingleton.Instance.Parametros.TPV, 0);
            //ActualizarCentral

            try
            {
                // Errors are logged and swallowed, so callers are not told when the maemes row was
                // left unchanged.
                AccesoDatos.ExecuteNonQuery("update maemes set idTicket=" + this.ID.idTicket + ", idTPV=" + this.ID.idTPV +
                                            ", idTPVlock=" + idTPVlock + ", idUltTPV=" + idTPVlock +
                                            ", idCamareroLock=" + idCamarero + ", OrdermanSNRLock='" + deviceSerialNumber + "' " +
                                            " where empresa=" + LANTAVIASingleton.Instance.Parametros.EMPRESA + " and restaurante=" + LANTAVIASingleton.Instance.Parametros.RESTAURANTE +
                                            "      and sala=" + this.idSala + " and mesa=" + this.idMesa, AccesoDatos.ConnectionStringBackOffice);
            }
            catch (Exception ex)
            {
                LANTAVIASingleton.Instance._log("Error al grabar la hora del ticket: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds one ticket line for each automatic article configured for this ticket's idPV. The
        /// join returns only articles that also exist in articulo_generico.
        /// </summary>
        public void AnadeArticulosAutomaticos()
        {
            IEnumerable<dynamic> artAutomaticosDyn;
            artAutomaticosDyn = AccesoDatos.QueryDynamicList("SELECT idArticulo,Cantidad " +
                                                        " FROM Art_Automaticos " +
                                                        " INNER JOIN articulo_generico on Art_Automaticos.idArticulo=articulo_generico.idArticuloGenerico " +
                                                        " WHERE idPV=" + this.idPV);

            if (artAutomaticosDyn.Count() == 0)
            {
                return;
            }

            foreach (var item in artAutomaticosDyn)
            {
                float Cantidad = (float)item.Cantidad;
                int lidArticulo = (int)item.idArticulo;

                //Si está selecionado el parámetro se multiplica la cantidad
                if (LANTAVIASingleton.Instance.Parametros.GetValor("MultCantPacks", @"SOFTWARE\LANTAVIA\FrontOffice") == "1")
                {
                    // The multiplication applies only when the MultCantPacks value is "1" and Paxs
                    // is non-zero. For example, Cantidad 2 with Paxs 3 adds a line of 6; with Paxs
                    // null or 0 the line keeps 2.
                    if ((Paxs ?? 0) != 0)
                    {
                        Cantidad = Cantidad * Paxs ?? 0;
                    }
                }

                this.AddNuevaLineaTicket(lidArticulo, Cantidad);
            }
        }





        /// <summary>
        /// Delegates to the VB6 bridge, passing its own method name from the current stack frame
        /// along with idTicket and the device serial. It parses the reply's idTicket entry, so a
        /// missing entry or a non-numeric value throws.
        /// </summary>
        public int BuscaTicketServer(int idTicket, int deviceSerialNumber)
        {
            String nomFuncionVb6 = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
            Dictionary<String, Object> parametros = new Dictionary<string, object>();
            parametros["idTicket"] = idTicket;
            parametros["OrdermanSnr"] = deviceSerialNumber;
            IDictionary resp = LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(nomFuncionVb6, parametros);
            return int.Parse(resp["idTicket"].ToString());
        }



        /// <summary>
        /// Returns the discount percentage from desc_horas for today's weekday and the current
        /// time, or 0 when no row applies.
        /// </summary>
        public decimal BuscaDescuentosHoras()
        {
            int diaSemana = (int)DateTime.Today.DayOfWeek;
            // DayOfWeek counts Sunday as 0, so adding 1 maps Sunday to 1 through Saturday to 7.
            // For example, Wednesday (3) becomes 4.
            diaSemana = diaSemana + 1;
            // HHmm turns the time into a number, so 14:05 is compared as 1405 against an inclusive
            // HoraInicio to HoraFin range. Ordering by idTPV descending puts a row for this TPV
            // ahead of an idTPV 0 row, which covers every TPV.
            return AccesoDatos.QueryScalar<decimal>("select Porcentaje From desc_horas" +
                                " where diasemana=" + diaSemana +
                                " and HoraInicio<=" + DateTime.Now.ToString("HHmm") +
                                " and HoraFin>=" + DateTime.Now.ToString("HHmm") +
                                "      and (idTPV=" + ID.idTPV +
                                " or idTPV=0) order by idTPV desc ", 0);
        }
    }
}
