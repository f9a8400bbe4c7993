/*
 * Picks a ticket's tariff, loads and adds its lines, finds tickets by key, lists open tickets and
 * locks a ticket's table. Open-ticket listing can work with a central back-office database. It
 * first imports open tickets that other terminals last touched. It then reads the local open
 * tickets and marks locally closed any that the central side reports as closed. Lines are loaded
 * lazily into `_lineasTicket`, and new lines are appended to that cached list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.ActiveRecord;
using System.Xml.Serialization;
using System.Data;
using System.Data.SqlClient;

namespace Lantavia.fo.Tablas
{
    public partial class cabticket : ActiveRecordBase<cabticket>
    {
        /// <summary>
        /// Each step treats 0 as "not found" and falls through to the next. For example, the stored
        /// procedure returns 0, the ticket's group is 0 and idFormato is 5. The group then comes
        /// from tb_pv for the point of sale, and the tariff from the form_tar row for that group
        /// and format 5. If that row also yields 0, the group's PorDefecto is used.
        /// </summary>
        public int BuscaTarifaFormatosPorTicket(int idFormato)
        {
            int tarifa = 0;
            // Starts from the ticket's own group; the point of sale's group replaces it only when
            // this is 0.
            var grupo_tarifas = this.GrupoTarifas;

            // Busca si hay una tarifa con formato específico para el ticket
            tarifa = StoredProcedures.sp_BuscaTarifa(ID.idTicket, PuntoVenta, idFormato);

            // Si no hay entradas en TicketDetalle para asignar tarifas por formato, entra por aqui
            // Si hay un formato e existe una línea en la tabla de tarifas por formato, coge esta tarifa
            if (tarifa == 0) { 
                if (grupo_tarifas == 0)
                    grupo_tarifas = AccesoDatos.QueryScalar<int>("select tarifa from tb_pv where idPv=" + PuntoVenta.ToString(), 0);

                // Format 0 means no format, so the group default is taken directly instead of a
                // form_tar row.
                if (idFormato == 0)
                    tarifa = AccesoDatos.QueryScalar<int>("select porDefecto from grupotarifas where Grupo=" + grupo_tarifas.ToString());
                else
                    tarifa = AccesoDatos.QueryScalar<int>("select tarifa from form_tar where grupo_Tarifas=" + grupo_tarifas.ToString() + " and formato=" + idFormato.ToString());
            }

            // Aqui todavía no tengo tarifa... miro la que esté en GrupoTarifas
            if (tarifa == 0)
            {
                // This fallback takes the default of the group found above (the ticket's or the
                // point of sale's); with no group, the first group by number supplies the default.
                if (grupo_tarifas == 0)
                    tarifa = AccesoDatos.QueryScalar<int>("select top 1 GrupoTarifas.PorDefecto from GrupoTarifas order by GrupoTarifas.Grupo");
                else
                    tarifa = AccesoDatos.QueryScalar<int>("select GrupoTarifas.PorDefecto from GrupoTarifas where GrupoTarifas.Grupo=" + grupo_tarifas.ToString());
            }

            // A result of 0 means none of the queries produced a tariff.
            return tarifa;
        }

        /// <summary>
        /// Añade una linea de tipo artículo al ticket
        /// </summary>
        /// <param name="articulo"></param>
        /// <param name="cantidad"></param>
        /// <returns></returns>
        public linticket AddNuevaLineaTicket(int articulo, float cantidad)
        {
            linticket lin = new linticket();
            lin.idArticulo = articulo;
            // The float quantity becomes decimal here, so any float rounding in the argument
            // carries into the line.
            lin.Cantidad = (decimal)cantidad;
            // The instance returned by GetNuevaLineaTicket replaces the one built above, and it is
            // that instance which is added and returned.
            lin = linticket.GetNuevaLineaTicket(this, lin);
            // Going through LineasTicket loads the stored lines first if nothing is cached, so the
            // new line joins the loaded list rather than an empty one.
            LineasTicket.Add(lin);
            return lin;
        }

        /// <summary>
        /// Las lineas del ticket
        /// </summary>
        public IList<linticket> LineasTicket
        {
            get
            {
                // The lazy load uses the default excluirLineasCobradas=true, so the cached list
                // omits fully paid lines; setting the property to null forces a fresh load on the
                // next read.
                if (_lineasTicket == null)
                    _lineasTicket = GetLineasTicket();
                return _lineasTicket;
            }
            set
            {
                _lineasTicket = value;
            }
        }

        /// <summary>
        /// Recuperación de lineas de un ticket
        /// </summary>
        /// <returns></returns>
        public IList<linticket> GetLineasTicket(bool excluirLineasCobradas = true)
        {
            // Lines with zero quantity or marked Borrado are never returned; the placeholders are
            // replaced with the numeric IDs below.
            string select = @"select * from linticket l 
			 where idTicket={idTicket} 
			 and idTPV={idTPV} 
			 and Cantidad<>0 
			 and Borrado=0 
			 ";
            select = select.Replace("{idTPV}", ID.idTPV.ToString());
            select = select.Replace("{idTicket}", ID.idTicket.ToString());
            // A line counts as paid only when pagado equals Cantidad, with null read as 0. A line
            // with Cantidad 2 and pagado null is kept.
            if (excluirLineasCobradas)
                select += " and isnull(pagado,0) <> isnull(Cantidad,0) ";
            return AccesoDatos.Query<linticket>(select, "", false);
        }

        public decimal GetImportePendienteCobro()
        {
            // Queries the lines afresh on every call instead of using the cached list; with no
            // lines the sum is 0.
            return GetLineasTicket().Select(lin => lin.GetImportePendienteCobro()).Sum();
        }

        /// <summary>
        /// Retorna el ticket a partir del ID del ticket
        /// </summary>
        /// <param name="ID"></param>
        /// <returns></returns>
        public static cabticket Find(string ID)
        {
            int idTPV = 0;
            int idTicket = 0;
            // Expects "idTPV:idTicket", so "3:120" becomes Find(3, 120). A part that fails to
            // parse stays 0. A string without a colon makes Split(':')[1] throw
            // IndexOutOfRangeException.
            int.TryParse(ID.Split(':')[0], out idTPV);
            int.TryParse(ID.Split(':')[1], out idTicket);
            return Find(idTPV, idTicket);
        }

        /// <summary>
        /// Recuperación de un ticket
        /// </summary>
        /// <param name="idTPV"></param>
        /// <param name="idTicket"></param>
        /// <returns></returns>
        public static cabticket Find(int idTPV, int idTicket, bool Importar = true, int deviceSerialNumber = 0)
        {
            // The import runs before the select, so the select sees whatever the import has
            // written locally.
            if (Importar)
                new cabticket().ImportarTicket(idTPV, idTicket, deviceSerialNumber);

            string select = @"select c.* from cabticket c where c.idTicket={idTicket} and c.idTPV={idTPV}";
            select = select.Replace("{idTPV}", idTPV.ToString());
            select = select.Replace("{idTicket}", idTicket.ToString());

            var tickets = AccesoDatos.Query<cabticket>(select, "", false);
            // Returns null when no local row matches.
            return tickets.FirstOrDefault();

        }

        /// <summary>
        /// Retorna los tickets abiertos
        /// </summary>
        /// <param name="mesa"></param>
        /// <returns></returns>
        public static IList<cabticket> GetTicketAbiertos(int mesa = 0, bool importar = false, int deviceSerialNumber = 0)
        {
            // The same filter, using alias c, is put into both the central query and the local
            // query below.
            string where = " c.Cerrado=0";
            if (mesa != 0)
                where = where + " and c.idMesa=" + mesa.ToString();
            if (importar)
            {
                if (LANTAVIASingleton.Instance.ComCentral(deviceSerialNumber))
                {
                    try
                    {
                        // Only tickets whose maemes row names a different last terminal are
                        // imported. Any exception is logged and the local listing still runs.
                        var ticketsCentral = AccesoDatos.QueryDynamicList(@"select c.idTPV, c.idTicket 
 from maemes
 inner join fo_cabticket c on c.idEmpresa=maemes.empresa and c.idRestaurante=maemes.restaurante and
                              c.idTPV=maemes.idTPV and c.idTicket=maemes.idTicket and " + where + @"
 where maemes.empresa=" + LANTAVIASingleton.Instance.Empresa.ToString() + @"
      and maemes.restaurante=" + LANTAVIASingleton.Instance.Restaurante.ToString() + @"
      and maemes.idUltTPV!=" + LANTAVIASingleton.Instance.TPV.ToString(),
AccesoDatos.ConnectionStringBackOffice);
                        foreach (var c in ticketsCentral)
                        {
                            new cabticket().ImportarTicket(c.idTPV, c.idTicket, deviceSerialNumber);
                        }
                    }
                    catch (Exception eError)
                    {
                        LANTAVIASingleton.Instance._log("Error al buscar los tickets abiertos: " + eError.Message);
                    }
                }
            }
            // The inner join with mesas drops open tickets whose room and table pair has no row in
            // mesas.
            var lst = AccesoDatos.Query<cabticket>(@"select c.* from cabticket c
 inner join mesas on c.idSala=mesas.idSala and c.idMesa=mesas.idMesa 
            where " + where, "", false);
            if (LANTAVIASingleton.Instance.ComCentral(deviceSerialNumber))
            {
                try
                {
                    if (LANTAVIASingleton.Instance._log != null) LANTAVIASingleton.Instance._log("De los tickets abiertos en local, cerramos los que están cerrados en el servidor");
                    // Builds a tuple list such as "(1,10),(1,11)" for the row-value IN test
                    // against the central table.
                    string tickets = "";
                    foreach (var c in lst)
                    {
                        if (tickets != "")
                            tickets += ",";
                        tickets += "(" + c.ID.idTPV.ToString() + "," + c.ID.idTicket.ToString() + ")";
                    }
                    // With no local open tickets, the central query is skipped, because an empty
                    // IN list would not be valid.
                    if (tickets != "")
                    {
                        var sql = @"select c.idTPV, c.idTicket from fo_cabticket c where c.idEmpresa=" + LANTAVIASingleton.Instance.Empresa.ToString() + @"
      and c.idRestaurante=" + LANTAVIASingleton.Instance.Restaurante.ToString() + @"
      and c.cerrado!=0 
      and (idTPV, idTicket) in (" + tickets + ")";
                        var cerradosEnServidor = AccesoDatos.QueryDynamicList(sql, AccesoDatos.ConnectionStringBackOffice);
                        // Only the database rows are updated, and lst is not filtered again.
                        // Tickets closed here are therefore still part of the list this call
                        // returns.
                        foreach (var c in cerradosEnServidor)
                        {
                            LANTAVIASingleton.Instance._log("Cerrando ticket en local (" + c.idTPV.ToString("000") + "-" + c.idTicket.ToString("00000000") + ")");
                            sql = "update cabticket set cerrado=1 where idTPV=" + c.idTPV + " and idTicket=" + c.idTicket;
                            AccesoDatos.ExecuteNonQuery(sql);
                        }
                    }
                }
                catch (Exception eError)
                {
                    LANTAVIASingleton.Instance._log("Error al buscar los tickets abiertos en el servidor: " + eError.Message);
                }
            }

            return lst;
        }

        public void BloquearTicket(int deviceSerialNumber, bool solo_en_servidor = false)
        {
            // idTPV 3 and idTicket 120 give "003-00000120".
            string idTicketOficial = this.ID.idTPV.ToString("000") + "-" + this.ID.idTicket.ToString("00000000");
            LANTAVIASingleton.Instance.Log("BloquearTicket (" + idTicketOficial + ")");
            // With solo_en_servidor set, no local change is saved, and the central lock uses
            // whatever idCamareroBloq already holds.
            if (!solo_en_servidor)
            {
                LANTAVIASingleton.Instance.Log("Bloqueando ticket");
                this.idCamareroBloq = GetCamareroComandero(deviceSerialNumber);
                Save();
            }
            if (LANTAVIASingleton.Instance.ComCentral(0))
            {
                // The central lock is keyed by room and table, not by ticket, so it marks the
                // maemes row for this table with the terminal, waiter and device serial.
                string s = "update maemes set idTPVLock=" + LANTAVIASingleton.Instance.TPV.ToString() + ", " +
                    "    idCamareroLock=" + this.idCamareroBloq.ToString() + ", " +
                    "    OrdermanSNRLock='" + deviceSerialNumber.ToString() + "' where empresa=" + LANTAVIASingleton.Instance.Empresa.ToString() + " and " +
                    "      restaurante=" + LANTAVIASingleton.Instance.Restaurante.ToString() + " and " +
                    "      sala=" + this.idSala.ToString() + " and mesa=" + this.idMesa.ToString();
                AccesoDatos.ExecuteNonQuery(s, AccesoDatos.ConnectionStringBackOffice);
            }
            LANTAVIASingleton.Instance.Log("Fin BloquearTicket");
        }

    }
}
