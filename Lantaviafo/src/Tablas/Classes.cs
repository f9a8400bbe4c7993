/*
 * Reads and updates the kitchen state of a ticket's lines in fo_imppantalla, and keeps the list of
 * kitchen groups. Four query methods return articles in four states: not yet sent, sent but not
 * served, already sent, and already served. Each one fills placeholders in a SQL template from
 * LANTAVIASingleton and the ticket, runs it on the back-office connection, moves the quantity into
 * the description with arreglarDescripcion, and may insert dish-type header rows with
 * anadirRegistrosTipoPlato. MarcharArticulosACocina passes a selection to the VB6 layer, while
 * ServirArticulosCocina writes the served state itself. GruposCocina keeps two static lists that
 * are loaded on first use and then reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Xml.XPath;
using System.IO.Compression;

namespace Lantavia.fo.Tablas {
    /// <summary>
    /// One row for the kitchen screens. It is either a grouped article whose quantity has been
    /// merged into Descripcion, or a dish-type header row whose idArticulo is 0.
    /// </summary>
    public class ArticulosMarchar {
        public string Descripcion { get; set; }
        public int idArticulo { get; set; }
        /// <summary>
        /// Every query selects this as 0. MarcharArticulosACocina sets it to 1 before the list is
        /// handed to VB6.
        /// </summary>
        public int marchar { get; set; }
        public DateTime HoraMarcado { get; set; }
        public DateTime HoraServido { get; set; }
        public string NombreCamarero { get; set; }
        public string DescTipoPlato { get; set; }
        public int idTipoPlato { get; set; }
        /// <summary>
        /// Text built by the SQL: a leading space followed by the number with two decimals, e.g. "
        /// 2.00". arreglarDescripcion empties it once the value is copied into Descripcion.
        /// </summary>
        public string Cantidad { get; set; }

        /// <summary>
        /// Returns the ticket's articles still waiting to be sent: neither served nor marked, with
        /// a printer and a real article. Rows are grouped per article, description and dish type.
        /// </summary>
        public static IList<ArticulosMarchar> GetArticulosMarchar(cabticket ticket) {
            // Each query method checks the central connection first and throws before building any
            // SQL if it is down.
            if (!LANTAVIASingleton.Instance.ComCentral()) {
                throw new Exception("No hay conexión con el servidor");
            }

            string q = "select i.idArticulo, ";
            // The correlated subquery divides a line's pending quantity by the number of
            // fo_imppantalla rows for that same line, sublinea and combination. The sum therefore
            // counts each line once: a line of 2 stored in two rows gives 2/2 + 2/2 = 2. If
            // CantidadMarchado is 1, the same line gives 1/2 + 1/2 = 1.
            q += "       concat(' ', format(ifnull(sum(" +
                                                "(select (i.Cantidad - ifnull(i.CantidadMarchado,0)) / count(*) " +
                                                "   from fo_imppantalla i2 " +
                                                "   where i.idEmpresa=i2.idEmpresa and i.idRestaurante=i2.idRestaurante and " +
                                                "         i.idTPV=i2.idTPV and i.idTicket=i2.idTicket and " +
                                                "         i.idLinea=i2.idLinea and i.idSublinea=i2.idSublinea and " +
                                                "         i.idCombSub=i2.idCombSub" +
                                                "   )" +
                                               "), 0), 2)) as Cantidad, i.Descripcion, " +
                "                               0 as marchar, i.idTipoPlato, ifnull(destpt.nombre, '') as DescTipoPlato\r\n" +
                "                from fo_imppantalla i\r\n                    left join maetpt on i.idEmpresa=maetpt.empresa and i.idTipoPlato=maetpt.codigo\r\n                    left join destpt on maetpt.empresa=destpt.empresa and maetpt.codigo=destpt.codigo and destpt.idioma={idIdioma}\r\n" +
                "                where i.idEmpresa={idEmpresa} and i.idRestaurante={idRestaurante} and \r\n" +
                "                      i.idTPV={idTPV} and i.idTicket={idTicket} and \r\n" +
                "                      ifnull(i.Servido,0)=0 and ifnull(i.Marcado, 0)=0 and\r\n" +
                "                      i.idImpresora != 0 and i.idArticulo != 0\r\n" +
                "                group by i.idArticulo, i.Descripcion, i.idTipoPlato\r\n" +
                "                order by case when ifnull(maetpt.orden, 0) = 0 then 9999 else maetpt.orden end, i.Descripcion";
            // Placeholders are replaced with plain text values. The LEFT JOINs keep articles that
            // have no dish type, with DescTipoPlato as ''. Ordering puts a dish-type order of 0 or
            // null last (as 9999), then sorts by description.
            q = q.Replace("{idEmpresa}", LANTAVIASingleton.Instance.Empresa.ToString());
            q = q.Replace("{idRestaurante}", LANTAVIASingleton.Instance.Restaurante.ToString());
            q = q.Replace("{idIdioma}", LANTAVIASingleton.Instance.Parametros.Idioma.ToString());
            q = q.Replace("{idTPV}", ticket.ID.idTPV.ToString());
            q = q.Replace("{idTicket}", ticket.ID.idTicket.ToString());
            var result = AccesoDatos.Query<ArticulosMarchar>(q, AccesoDatos.ConnectionStringBackOffice);
            // Runs before the headers are inserted, so header rows are never rewritten.
            arreglarDescripcion(result);

            // Headers are added only when the parameter is exactly "1".
            if (LANTAVIASingleton.Instance.Parametros.PermitirMarcharServirTipoPlato == "1")
                anadirRegistrosTipoPlato(result);

            return result;
        }

        /// <summary>
        /// Returns the articles already sent to the kitchen (Marcado=1) and not yet served. It has
        /// the same grouping, ordering and post-processing as GetArticulosMarchar.
        /// </summary>
        public static IList<ArticulosMarchar> GetArticulosServir(cabticket ticket) {
            if (!LANTAVIASingleton.Instance.ComCentral()) {
                throw new Exception("No hay conexión con el servidor");
            }

            string q = "select i.idArticulo,";
            // The pending quantity here is Cantidad minus CantidadServido. It is spread over the
            // line's duplicate rows in the same way as when sending.
            q += "       concat(' ', format(ifnull(sum(" +
                                                "(select (i.Cantidad - ifnull(i.CantidadServido,0)) / count(*) " +
                                                "   from fo_imppantalla i2 " +
                                                "   where i.idEmpresa=i2.idEmpresa and i.idRestaurante=i2.idRestaurante and " +
                                                "         i.idTPV=i2.idTPV and i.idTicket=i2.idTicket and " +
                                                "         i.idLinea=i2.idLinea and i.idSublinea=i2.idSublinea and " +
                                                "         i.idCombSub=i2.idCombSub" +
                                                "   )" +
                                               "), 0), 2)) as Cantidad, i.Descripcion, " +
                "                        0 as marchar, i.idTipoPlato, ifnull(destpt.nombre, '') as DescTipoPlato\r\n" +
                "                from fo_imppantalla i\r\n                    left join maetpt on i.idEmpresa=maetpt.empresa and i.idTipoPlato=maetpt.codigo\r\n                    left join destpt on maetpt.empresa=destpt.empresa and maetpt.codigo=destpt.codigo and destpt.idioma={idIdioma}\r\n" +
                "                where i.idEmpresa={idEmpresa} and i.idRestaurante={idRestaurante} and \r\n" +
                "                      i.idTPV={idTPV} and i.idTicket={idTicket} and \r\n" +
                "                      ifnull(i.Servido,0)=0 and ifnull(marcado, 0)=1  and\r\n" +
                "                      i.idImpresora != 0 and i.idArticulo != 0\r\n" +
                "                group by i.idArticulo, i.Descripcion, i.idTipoPlato\r\n" +
                "                order by case when ifnull(maetpt.orden, 0) = 0 then 9999 else maetpt.orden end, i.Descripcion";
            q = q.Replace("{idEmpresa}", LANTAVIASingleton.Instance.Empresa.ToString());
            q = q.Replace("{idRestaurante}", LANTAVIASingleton.Instance.Restaurante.ToString());
            q = q.Replace("{idTPV}", ticket.ID.idTPV.ToString());
            q = q.Replace("{idTicket}", ticket.ID.idTicket.ToString());
            q = q.Replace("{idIdioma}", LANTAVIASingleton.Instance.Parametros.Idioma.ToString());
            var result = AccesoDatos.Query<ArticulosMarchar>(q, AccesoDatos.ConnectionStringBackOffice);
            arreglarDescripcion(result);

            if (LANTAVIASingleton.Instance.Parametros.PermitirMarcharServirTipoPlato == "1")
                anadirRegistrosTipoPlato(result);

            return result;
        }

        /// <summary>
        /// Prefixes each article's description with its rounded quantity and clears Cantidad. Rows
        /// whose Cantidad is "" or "0" are left untouched.
        /// </summary>
        private static void arreglarDescripcion(IList<ArticulosMarchar> lista) {
            for (int i = 0; i < lista.Count(); i++) {
                ArticulosMarchar a = lista.ElementAt(i);
                if (!a.Cantidad.Equals("") && !a.Cantidad.Equals("0")) {
                    // The dot from the SQL format is swapped for a comma before parsing. The
                    // leading space is accepted by float.Parse.
                    float cant = float.Parse(a.Cantidad.Replace(".", ","));

                    // If the value is more than 0.09 away from its nearest whole number, two
                    // decimals are kept, otherwise the whole number is used. Examples: 1.5 gives
                    // "1.50 x Descripcion", 2.00 gives "2 x Descripcion", and 2.05 gives "2 x
                    // Descripcion".
                    if (Math.Abs(decimal.Round(cant.ToDecimal(), 0) - decimal.Round(cant.ToDecimal(), 2)) > decimal.Parse("0.09")) {
                        a.Descripcion = decimal.Round(cant.ToDecimal(), 2).ToString() + " x " + a.Descripcion;
                        a.Cantidad = "";
                    } else {
                        a.Descripcion = decimal.Round(cant.ToDecimal(), 0).ToString() + " x " + a.Descripcion;
                        a.Cantidad = "";
                    }
                }
            }
        }

        /// <summary>
        /// Inserts a header row "== NAME ==" before each run of rows with the same DescTipoPlato.
        /// This relies on the query having ordered rows by dish type.
        /// </summary>
        private static void anadirRegistrosTipoPlato(IList<ArticulosMarchar> lista) {
            string tp = "";
            for (int i = 0; i < lista.Count(); i++) {
                ArticulosMarchar a = lista.ElementAt(i);
                // Trace with [A(Entrantes), B(Entrantes), C(Postres)]: the result is
                // [==ENTRANTES==, A, B, ==POSTRES==, C]. Leading rows with an empty DescTipoPlato
                // get no header, because tp starts as "".
                if (!a.DescTipoPlato.Equals(tp)) {
                    ArticulosMarchar am = new ArticulosMarchar();
                    am.idArticulo = 0;
                    am.idTipoPlato = a.idTipoPlato;
                    am.Descripcion = "== " + a.DescTipoPlato.ToUpper() + " ==";
                    // The insert pushes the current article to i+1. The next pass meets it again,
                    // but tp now matches, so no second header appears. The header keeps the dish
                    // type id so it can be told apart.
                    lista.Insert(i, am);
                    tp = a.DescTipoPlato;
                }
            }
        }

        /// <summary>
        /// Returns what has been sent, served or not, along with the minute it was sent and the
        /// sending waiter. Separate sendings of one article stay separate rows.
        /// </summary>
        public static IList<ArticulosMarchar> GetArticulosMarchados(cabticket ticket) {
            if (!LANTAVIASingleton.Instance.ComCentral()) {
                throw new Exception("No hay conexión con el servidor");
            }

            string q = "select i.idArticulo, ";
            // The quantity is CantidadMarchado, spread over duplicate rows as in
            // GetArticulosMarchar. Grouping by left(HoraMarcado, 16), i.e. "yyyy-mm-dd hh:mm", and
            // by idLinea splits the same article into one row per minute and line.
            q += "       concat(' ', format(ifnull(sum(" +
                                                "(select ifnull(i.CantidadMarchado,0) / count(*) " +
                                                "   from fo_imppantalla i2 " +
                                                "   where i.idEmpresa=i2.idEmpresa and i.idRestaurante=i2.idRestaurante and " +
                                                "         i.idTPV=i2.idTPV and i.idTicket=i2.idTicket and " +
                                                "         i.idLinea=i2.idLinea and i.idSublinea=i2.idSublinea and " +
                                                "         i.idCombSub=i2.idCombSub" +
                                                "   )" +
                                               "), 0), 2)) as Cantidad, i.Descripcion, " +
                "                     i.idTipoPlato, ifnull(destpt.nombre, '') as DescTipoPlato,\r\n" +
                "                               i.HoraMarcado, maecam.usuario as NombreCamarero\r\n                from fo_imppantalla i\r\n                    left join maecam on i.idEmpresa=maecam.empresa and i.idRestaurante=maecam.restaurante and i.idEmpleadoMarchado=maecam.codigo\r\n                    left join maetpt on i.idEmpresa=maetpt.empresa and i.idTipoPlato=maetpt.codigo\r\n                    left join destpt on maetpt.empresa=destpt.empresa and maetpt.codigo=destpt.codigo and destpt.idioma={idIdioma}\r\n" +
                "                where i.idEmpresa={idEmpresa} and i.idRestaurante={idRestaurante} and \r\n" +
                "                      i.idTPV={idTPV} and i.idTicket={idTicket} and \r\n" +
                "                      ifnull(i.Marcado, 0)=1 and\r\n" +
                "                      i.idImpresora != 0 and i.idArticulo != 0\r\n" +
                "                group by i.idArticulo, i.Descripcion, left(i.HoraMarcado, 16), i.idLinea, i.idTipoPlato\r\n" +
                "                order by case when ifnull(maetpt.orden, 0) = 0 then 9999 else maetpt.orden end, \r\n" +
                "                         i.idLinea, left(i.HoraMarcado, 16), i.Descripcion";
            q = q.Replace("{idEmpresa}", LANTAVIASingleton.Instance.Empresa.ToString());
            q = q.Replace("{idRestaurante}", LANTAVIASingleton.Instance.Restaurante.ToString());
            q = q.Replace("{idTPV}", ticket.ID.idTPV.ToString());
            q = q.Replace("{idTicket}", ticket.ID.idTicket.ToString());
            q = q.Replace("{idIdioma}", LANTAVIASingleton.Instance.Parametros.Idioma.ToString());
            var result = AccesoDatos.Query<ArticulosMarchar>(q, AccesoDatos.ConnectionStringBackOffice);
            arreglarDescripcion(result);

            // Unlike the pending lists, this list always gets dish-type headers, whatever the
            // parameter says.
            anadirRegistrosTipoPlato(result);

            return result;
        }

        /// <summary>
        /// Returns served articles with the minute they were served and the waiter who served them.
        /// Grouping is per article, line and minute of HoraServido.
        /// </summary>
        public static IList<ArticulosMarchar> GetArticulosServidos(cabticket ticket) {
            if (!LANTAVIASingleton.Instance.ComCentral()) {
                throw new Exception("No hay conexión con el servidor");
            }

            string q = "select i.idArticulo,";
            // If nothing was recorded in CantidadServido, the whole line quantity is counted as
            // served: Cantidad 3 with CantidadServido 0 yields 3.
            q += "       concat(' ', format(ifnull(sum(" +
                                                "(select case when ifnull(i.CantidadServido,0) = 0 then i.cantidad else ifnull(i.CantidadServido,0) end / count(*) " +
                                                "   from fo_imppantalla i2 " +
                                                "   where i.idEmpresa=i2.idEmpresa and i.idRestaurante=i2.idRestaurante and " +
                                                "         i.idTPV=i2.idTPV and i.idTicket=i2.idTicket and " +
                                                "         i.idLinea=i2.idLinea and i.idSublinea=i2.idSublinea and " +
                                                "         i.idCombSub=i2.idCombSub" +
                                                "   )" +
                                               "), 0), 2)) as Cantidad, i.Descripcion, " +
                "                     i.idTipoPlato, ifnull(destpt.nombre, '') as DescTipoPlato,\r\n" +
                "                               i.HoraServido, maecam.usuario as NombreCamarero\r\n                from fo_imppantalla i\r\n                    left join maecam on i.idEmpresa=maecam.empresa and i.idRestaurante=maecam.restaurante and i.idCamareroServido=maecam.codigo\r\n                    left join maetpt on i.idEmpresa=maetpt.empresa and i.idTipoPlato=maetpt.codigo\r\n                    left join destpt on maetpt.empresa=destpt.empresa and maetpt.codigo=destpt.codigo and destpt.idioma={idIdioma}\r\n" +
                "                where i.idEmpresa={idEmpresa} and i.idRestaurante={idRestaurante} and \r\n" +
                "                      i.idTPV={idTPV} and i.idTicket={idTicket} and \r\n" +
                "                      ifnull(i.Servido, 0)=1 and\r\n" +
                "                      i.idImpresora != 0 and i.idArticulo != 0\r\n" +
                "                group by i.idArticulo, i.Descripcion, left(i.HoraServido, 16), i.idLinea, i.idTipoPlato\r\n" +
                "                order by case when ifnull(maetpt.orden, 0) = 0 then 9999 else maetpt.orden end, \r\n" +
                "                         i.idLinea, left(i.HoraServido, 16), i.Descripcion";
            q = q.Replace("{idEmpresa}", LANTAVIASingleton.Instance.Empresa.ToString());
            q = q.Replace("{idRestaurante}", LANTAVIASingleton.Instance.Restaurante.ToString());
            q = q.Replace("{idTPV}", ticket.ID.idTPV.ToString());
            q = q.Replace("{idTicket}", ticket.ID.idTicket.ToString());
            q = q.Replace("{idIdioma}", LANTAVIASingleton.Instance.Parametros.Idioma.ToString());
            var result = AccesoDatos.Query<ArticulosMarchar>(q, AccesoDatos.ConnectionStringBackOffice);
            arreglarDescripcion(result);

            anadirRegistrosTipoPlato(result);

            return result;
        }

        /// <summary>
        /// Marks every given article for sending and hands the ticket keys, the waiter and the list
        /// to the VB6 layer. No SQL runs here.
        /// </summary>
        public static void MarcharArticulosACocina(cabticket ticket, int idCamarero, List<ArticulosMarchar> articulos_marchar) {
            foreach (ArticulosMarchar o in articulos_marchar) {
                // This changes the caller's objects, so after the call their marchar value is 1.
                o.marchar = 1;
            }
            var parametros = new Dictionary<string, object>();
            parametros["idTPV"] = ticket.ID.idTPV;
            parametros["idTicket"] = ticket.ID.idTicket;
            parametros["idCamarero"] = idCamarero;
            parametros["articulos_marchar"] = articulos_marchar;
            LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6<Dictionary<string, object>>(parametros, @"");
        }

        /// <summary>
        /// Marks as served every sent, unserved row of the ticket that matches each article and
        /// dish type, stamping the current time and the waiter.
        /// </summary>
        public static void ServirArticulosCocina(cabticket ticket, int idCamarero, List<ArticulosMarchar> articulos_servir) {
            if (!LANTAVIASingleton.Instance.ComCentral()) {
                throw new Exception("No hay conexión con el servidor");
            }

            foreach (ArticulosMarchar o in articulos_servir) {

                // The update covers all matching rows of the ticket, not a given quantity. A null
                // dish type is compared as 0, so an article with idTipoPlato 0 also matches rows
                // that have no dish type.
                string q = "update fo_imppantalla " +
                           "            set Servido = 1,\r\n                                HoraServido='{HoraServido}',\r\n                                idCamareroServido={idCamareroServido}\r\n" +
                           "            where idEmpresa={idEmpresa} and idRestaurante={idRestaurante} and \r\n" +
                           "                  idTPV={idTPV} and idTicket={idTicket} and \r\n" +
                           "                  idArticulo={idArticulo} and \r\n" +
                           "                  ifnull(idTipoPlato,0)={idTipoPlato} and\r\n" +
                           "                  ifnull(Servido,0)=0 and ifnull(Marcado,0)=1";
                q = q.Replace("{idEmpresa}", LANTAVIASingleton.Instance.Empresa.ToString());
                q = q.Replace("{idRestaurante}", LANTAVIASingleton.Instance.Restaurante.ToString());
                q = q.Replace("{idTPV}", ticket.ID.idTPV.ToString());
                q = q.Replace("{idTicket}", ticket.ID.idTicket.ToString());
                q = q.Replace("{idArticulo}", o.idArticulo.ToString());
                q = q.Replace("{idTipoPlato}", o.idTipoPlato.ToString());
                // The timestamp is built from the current date and hour, using the project's SQL
                // formatting helpers.
                q = q.Replace("{HoraServido}", DateTime.Now.ToStringDateSQLFormat() + " " + DateTime.Now.ToStringHourSQLFormat());
                q = q.Replace("{idCamareroServido}", idCamarero.ToString());
                AccesoDatos.ExecuteNonQuery(q, AccesoDatos.ConnectionStringBackOffice);

                // After the SQL update, sent and unserved rows of the article and dish type are
                // also saved through the entity layer.
                foreach (fo_imppantalla i in fo_imppantalla.GetEntidades(ticket.ID.idTPV, ticket.ID.idTicket, "isnull(Servido,0)=0 and isnull(Marcado,0)=1 and idArticulo=" + o.idArticulo.ToString() + " and isnull(idTipoPlato,0)=" + o.idTipoPlato.ToString(), "")) {
                    i.Servido = 1;
                    i.HoraServido = DateTime.Now;
                    i.idCamareroServido = idCamarero;
                    i.Save();
                }

            }
        }
    }

    /// <summary>
    /// Kitchen groups that are active (situacion 'A'), with their descriptions in the configured
    /// language.
    /// </summary>
    public class GruposCocina {
        public string Descripcion { get; set; }
        public int codigo { get; set; }
        public int orden { get; set; }
        /// <summary>
        /// Process-wide caches, one without and one with the default entry. Once filled, nothing
        /// shown here reloads them.
        /// </summary>
        private static List<GruposCocina> grupos;
        private static List<GruposCocina> grupos_incluye_por_defecto;

        /// <summary>
        /// Loads the cached list if needed and searches it in a linear scan. It uses the list
        /// without the default entry, so code 0 is found only if a real group has that code.
        /// </summary>
        public static GruposCocina getGrupoCocina(int idGrupo) {
            if (grupos == null) {
                GetGruposCocina();
            }
            foreach (GruposCocina g in grupos) {
                if (g.codigo == idGrupo) {
                    return g;
                }
            }
            // An unknown group code throws instead of returning null.
            throw new Exception("No existe el grupo de cocina " + idGrupo);
        }

        /// <summary>
        /// Returns the cached list for the chosen variant, or queries and stores it on first use.
        /// The two variants are cached separately.
        /// </summary>
        public static IList<GruposCocina> GetGruposCocina(bool anadir_elemento_por_defecto = false) {
            if (anadir_elemento_por_defecto) {
                if (grupos_incluye_por_defecto != null) {
                    return grupos_incluye_por_defecto;
                }
            } else {
                if (grupos != null) {
                    return grupos;
                }
            }

            // The inner join drops any group that has no description in the current language. Rows
            // are ordered by orden and then by codigo.
            string q = "select m.codigo, d.nombre as Descripcion, m.orden\r\n                from maegrupcocina as m\r\n                    inner join desgrupcocina as d on m.codigo=d.codigo and d.idioma={idIdioma}\r\n" +
                       "                where m.situacion='A'\r\n                order by m.orden, m.codigo";
            q = q.Replace("{idIdioma}", LANTAVIASingleton.Instance.Parametros.Idioma.ToString());
            if (anadir_elemento_por_defecto) {
                grupos_incluye_por_defecto = AccesoDatos.Query<GruposCocina>(q, "");
                var g = new GruposCocina();
                g.codigo = 0;
                g.Descripcion = "Por defecto";
                // A "Por defecto" entry with code 0 and orden 0 is placed first, before the
                // ordered groups.
                grupos_incluye_por_defecto.Insert(0, g);
                return grupos_incluye_por_defecto;
            } else {
                grupos = AccesoDatos.Query<GruposCocina>(q, "");
                return grupos;
            }
        }
    }
}
