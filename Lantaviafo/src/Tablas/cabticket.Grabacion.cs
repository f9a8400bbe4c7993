/*
 * Saves a ticket header with its lines, and passes kitchen printing, ticket import, ticket export
 * and table-lock checks to VB6 as parameter dictionaries through
 * LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6. saveTicket numbers new lines after the
 * highest stored idLinea, saves every line, marks the associated lines of deleted lines as
 * deleted, then saves the header and may export it. ExportarTicket first asks the back-office
 * database whether the ticket is closed and throws if it is. BuscaGrupoTarifas picks a tariff and
 * tariff group from the point of sale, the holiday calendar and the time slots for the current day
 * and time.
 */
namespace Lantavia.fo.Tablas
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Castle.ActiveRecord;


    public partial class cabticket
    {
        /// <summary>
        /// Lines are saved before the header, and the export runs only after the header is saved;
        /// solo_grabar_cabticket saves the header alone and skips lines, deletions and export.
        /// </summary>
        public void saveTicket(int deviceSerialNumber, bool solo_grabar_cabticket = false)
        {
            if (solo_grabar_cabticket)
            {
                base.Save();
                return;
            }

            int max = 0;

            foreach (linticket lin in LineasTicket)
            {
                if (lin.EsLineaNueva)
                {
                    // The stored maximum is read only for the first new line; every later new line
                    // just increments it, so if the stored maximum is 5, two new lines get 6 and
                    // 7.
                    if (max == 0)
                    {
                        string sql = "select max(idLinea) from linticket where idTPV="
                            + this.ID.idTPV.ToString()
                            + " and idTicket=" + this.ID.idTicket.ToString();
                        max = AccesoDatos.QueryScalar<int>(sql, 0);
                    }

                    max++;
                    lin.ID.idLinea = max;
                    // Any newly numbered line sets TickImpreso back to 0.
                    this.TickImpreso = 0;

                    // Clearing the flag keeps a later save from giving the line a second number.
                    lin.EsLineaNueva = false;
                }

                lin.Save();
            }

            // This second pass runs after every line is saved; each line with Borrado 1 passes
            // that mark to the lines from GetLinTicketAsociadas, and each of those is saved on its
            // own.
            foreach (linticket lin in LineasTicket)
            {
                if (lin.Borrado == 1)
                {
                    foreach (linticket sub in lin.GetLinTicketAsociadas())
                    {
                        sub.Borrado = 1;
                        sub.Save();
                    }
                }
            }


            base.Save();


            // The export is requested with async true and restar_stock false, and it frees the
            // table according to liberarMesaAlExportar.
            if (this.exportarAlGrabar)
            {
                this.ExportarTicket(this.ID.idTPV, this.ID.idTicket, deviceSerialNumber, true, false, this.liberarMesaAlExportar);
            }
        }

        /// <summary>
        /// Routes the plain ActiveRecord save through saveTicket with device serial 0, so lines are
        /// also saved and the export also runs.
        /// </summary>
        public override void Save()
        {
            this.saveTicket(0);
        }


        public void ImprimirCocina(string evento, int _idCamarero, int ordermanSnr)
        {
            var parametros = new Dictionary<string, object>();
            parametros["idTPV"] = this.ID.idTPV;
            parametros["idTicket"] = this.ID.idTicket;
            parametros["idCamarero"] = _idCamarero;
            parametros["evento"] = evento;
            parametros["OrdermanSnr"] = ordermanSnr;

            // When the registry value OrdermanUsarSiemprePVSecundario converts to 1, the flag
            // forzar_usar_pv_secundario is sent as "S"; otherwise the key is left out.
            if (AccesoDatos.ToInt(LANTAVIASingleton.Instance.Parametros.GetValor("OrdermanUsarSiemprePVSecundario", "SOFTWARE\\LANTAVIA\\FrontOffice"), 0) == 1)
            {
                parametros["forzar_usar_pv_secundario"] = "S";
            }

            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(parametros);
            // The cached line collection is cleared after the VB6 call.
            _lineasTicket = null;
        }

        public void ImportarTicket(int idTPV, int idTicket, int deviceSerialNumber)
        {
            // The name of the current method, ImportarTicket, is passed as the instruction name,
            // unlike the other calls here, which send parameters only.
            var method = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;

            var parametros = new Dictionary<string, object>();
            parametros["idTPV"] = idTPV;
            parametros["idTicket"] = idTicket;
            parametros["OrdermanSnr"] = deviceSerialNumber;

            // Ids are zero-padded for the log, so idTPV 3 and idTicket 42 give "003-00000042".
            LANTAVIASingleton.Instance.Log("Importando ticket " + idTPV.ToString("000") + "-" + idTicket.ToString("00000000"));

            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(method, parametros);

            LANTAVIASingleton.Instance.Log("Fin Importando ticket " + idTPV.ToString("000") + "-" + idTicket.ToString("00000000"));
        }


        public void ExportarTicket(int idTPV, int idTicket, int deviceSerialNumber, bool async = false, bool restar_stock = false, bool liberar_mesa = true, bool exporta_aunque_este_cerrado = false)
        {
            string sticket = idTPV.ToString("000") + "-" + idTicket.ToString("00000000");


            // The closed check reads fo_cabticket through the back-office connection, filtered by
            // the company and restaurant of the singleton; a value of 1 logs the query and throws
            // before anything is sent to VB6.
            if (exporta_aunque_este_cerrado == false)
            {
                string sql_check_ticket_cerrado =
                    "select cerrado from fo_cabticket where idEmpresa=" + LANTAVIASingleton.Instance.Empresa.ToString()
                    + " and       idRestaurante=" + LANTAVIASingleton.Instance.Restaurante.ToString()
                    + " and       idTPV=" + idTPV.ToString()
                    + " and       idTicket=" + idTicket.ToString();

                int ticket_cerrado = AccesoDatos.QueryScalar<int>(sql_check_ticket_cerrado, 0,
                    AccesoDatos.ConnectionStringBackOffice);
                if (ticket_cerrado == 1)
                {
                    LANTAVIASingleton.Instance.Log("Ticket " + sticket + " cerrado en el servidor. SNR: " + deviceSerialNumber.ToString());
                    LANTAVIASingleton.Instance.Log(sql_check_ticket_cerrado);
                    throw new Exception("¡Este ticket (" + sticket + ") ya está cerrado en el servidor! Apaga y enciende de nuevo el terminal, por favor.");
                }
            }

            var parametros = new Dictionary<string, object>();
            parametros["idTPV"] = idTPV;
            parametros["idTicket"] = idTicket;
            parametros["restar_stock"] = restar_stock;
            parametros["OrdermanSnr"] = deviceSerialNumber;
            // liberar_mesa is sent as "S" or "N", while restar_stock is sent as a bool.
            parametros["liberar_mesa"] = liberar_mesa ? "S" : "N";

            LANTAVIASingleton.Instance.Log("Exportando ticket " + sticket);

            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(parametros);

            LANTAVIASingleton.Instance.Log("Fin Exportando ticket " + sticket);
        }

        
        public bool VerifTicketLock(int idSala, int idMesa, out string mensaje, int deviceSerialNumber, int idCamarero)
        {
            var parametros = new Dictionary<string, object>();
            parametros["idSala"] = idSala;
            parametros["idMesa"] = idMesa;
            parametros["OrdermanSnr"] = deviceSerialNumber;
            parametros["idCamarero"] = idCamarero;
            
            var r = LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(parametros);

            mensaje = "";

            // A null VB6 result returns false with an empty message.
            if (r == null)
                return false;
            
            // The message is copied whenever it is present, even when the result is false.
            if (r.Contains("mensaje"))
                mensaje = r["mensaje"].ToString();

            // True needs both a "mensaje" key and an "ok" value that converts to true.
            if (r.Contains("mensaje") && AccesoDatos.ToBoolean(r["ok"]))
            {
                return true;
            }
            else
            {
                    return false;
            }
        }
        


        public int BuscaGrupoTarifas(int idPV, out int idGrupoTarifa) // Busca grupo tarifas asociado al punto de venta o al pv 0 en los grupos de tarifas horas (pv=0 sería para general)
        {
            int idTarifa = 0;
            int idTarifaFestivo = 0;
            idGrupoTarifa = 0;
            string sql;

            sql = "select tarifa, TarifaFestivos, Grupo from tb_pv inner join grupotarifas on tb_pv.tarifa=grupotarifas.Grupo where idPv=" + idPV.ToString();
            dynamic r = AccesoDatos.QueryDynamic(sql);
            if (r.ok == true)
            {
                idTarifa = (int)r.tarifa;
                idTarifaFestivo = (int)r.TarifaFestivos;
                idGrupoTarifa = (int)r.Grupo;
            }

            // Sunday (0) becomes 7, giving Monday 1 to Sunday 7; 8 is set below for holidays.
            DayOfWeek dow = DateTime.Today.DayOfWeek;
            int idDow = (int)dow;

            if (idDow == 0)
            {
                idDow = 7;
            }

            // The calendar is read only when the point of sale has a holiday tariff, and it uses
            // the session date.
            if (idTarifaFestivo != 0)
            {
                sql = "select Festivo from Calendario where Fecha=" + AccesoDatos.ToStringDateSQLFormat(LANTAVIASingleton.Instance.FechaSesionActual, true, "-");
                r = AccesoDatos.QueryDynamic(sql);
                if (r.ok == true)
                {
                    if (r.Festivo == "S")
                    {
                        idTarifa = idTarifaFestivo;
                        idGrupoTarifa = idTarifaFestivo; // grupo es el mismo que el de la tarifa.
                        idDow = 8; // forzar día festivo
                    }
                }
            }

            // Times are compared as HHmm numbers, so 14:05 gives 1405; ordering by pv descending
            // puts rows for this point of sale ahead of the general pv=0 rows.
            sql = "select PorDefecto, Grupo From grupotarifas left join grupotarifashoras on grupotarifas.grupo=grupotarifashoras.grupotarifa where diasemana=" + idDow.ToString() +
            " and HoraInicio<=" + DateTime.Now.ToString("HHmm") + "      and HoraFin>=" + DateTime.Now.ToString("HHmm") + " and       (pv=" + idPV.ToString() + " or pv=0) order by pv desc";


            r = AccesoDatos.QueryDynamic(sql);
            if (r.ok == true)
            {
                idTarifa = (int)r.PorDefecto;
                idGrupoTarifa = (int)r.Grupo;
            }

            // When no time slot and no tb_pv row gave a group, the tb_pv join is tried again; if
            // it still finds nothing, the out group stays 0.
            if (idGrupoTarifa == 0)
            {
                // mirar en tb_pv y grupotarifas
                sql = "select tarifa, Grupo from tb_pv inner join grupotarifas on tb_pv.tarifa=grupotarifas.Grupo where idPv=" + idPV.ToString();
                r = AccesoDatos.QueryDynamic(sql);
                if (r.ok == true)
                {
                    idTarifa = (int)r.tarifa;
                    idGrupoTarifa = (int)r.Grupo;
                }
            }


            // The time slot's PorDefecto wins over the point of sale's tariff; with no matching
            // slot, the tb_pv tariff, or its holiday tariff on a holiday, is returned.
            return idTarifa;
        }
    }
}
