/*
 * Tests the code that reads and writes the central BackOffice server (MariaDB) next to the local
 * database: kitchen lists built from fo_imppantalla, marching and serving items, locking a table
 * in maemes, importing open tickets of other terminals, and the logged-in waiter of a handheld.
 * Cocina seeds the central kitchen data, and Fila (from the base class) adds the local rows that
 * base.Dispose removes. Dispose empties the central tables outright. List calls go through
 * EnEspanol so quantities are parsed with a Spanish culture, and ConParametro swaps a parameter
 * only while an action runs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Lantavia.fo;
using Lantavia.fo.Tablas;
using Xunit;

namespace Tests
{
    // El servidor central (BackOffice, MariaDB): listas de cocina, bloqueo de mesas, tickets abiertos
    // de otros terminales y camarero logueado. Empresa, restaurante y TPV son 1 (FrontOffice.reg);
    // las filas locales usan los ids 8xx y se borran al acabar, las del central se borran todas.
    public class PruebasCentral : FilasDePrueba
    {
        /// <summary>
        /// Only the key is set: the list functions look the ticket up by TPV 1 and ticket 801.
        /// </summary>
        readonly cabticket _ticket = new cabticket { ID = new cabticket.cabticketPk { idTPV = 1, idTicket = 801 } };

        public PruebasCentral()
        {
            var singleton = LANTAVIASingleton.Instance;
        }

        /// <summary>
        /// Local rows go first through the base class; then every row of these central tables is
        /// deleted, with no filter.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            foreach (string t in new[] { "fo_imppantalla", "fo_cabticket", "maemes", "maecam", "maetpt", "destpt" })
                Central("delete from " + t);
        }

        /// <summary>
        /// Both helpers use the BackOffice connection string; LeerCentral returns the query's
        /// scalar result as a string.
        /// </summary>
        static void Central(string sql) { AccesoDatos.ExecuteNonQuery(sql, AccesoDatos.ConnectionStringBackOffice); }
        static string LeerCentral(string sql) { return AccesoDatos.QueryScalar<string>(sql, null, AccesoDatos.ConnectionStringBackOffice); }

        // Un parámetro con otro valor mientras corre la acción
        internal static void ConParametro(string nombre, string valor, Action accion)
        {
            // The old value is read before the change and put back in finally, even if the action
            // throws.
            var p = LANTAVIASingleton.Instance.Parametros;
            string anterior = p.GetValor(nombre);
            p.SetValor(nombre, valor);
            try { accion(); }
            finally { p.SetValor(nombre, anterior); }
        }

        // arreglarDescripcion lee la cantidad con la coma decimal del Windows en español
        static IList<ArticulosMarchar> EnEspanol(Func<cabticket, IList<ArticulosMarchar>> lista, cabticket ticket)
        {
            // Only the current thread's culture is changed, and it is restored in finally.
            var cultura = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("es-ES");
            try { return lista(ticket); }
            finally { Thread.CurrentThread.CurrentCulture = cultura; }
        }

        // Tipos de plato: Entrantes (orden 1), Primeros (2) y Postres (sin orden, al final).
        // Ticket 1-801: sopa (pedida 3, marchada 1) en dos impresoras, croquetas y flan sin marchar,
        // pan sin impresora, vino marchado y merluza ya servida.
        void Cocina()
        {
            // The third column is the order: type 2 (Entrantes) comes first, type 1 (Primeros)
            // second, and type 3 with order 0 (Postres) goes last.
            Central("insert into maetpt values (1, 1, 2), (1, 2, 1), (1, 3, 0)");
            // The extra row for type 1 is in another language, so it must not appear in the
            // headers.
            Central("insert into destpt values (1, 1, 1, 'Primeros'), (1, 2, 1, 'Entrantes'), (1, 3, 1, 'Postres'), (1, 1, 2, 'First')");
            // Waiter codes 803 and 804 are what idEmpleadoMarchado and idCamareroServido refer to
            // when names are shown.
            Central("insert into maecam (empresa, restaurante, codigo, usuario) values (1, 1, 803, 'Ana'), (1, 1, 804, 'Luis')");
            // Soup has one row per printer for the same line. Pan has printer 0, one flan belongs
            // to ticket 802, wine is marched but not served, and hake is marched and served.
            Central(@"insert into fo_imppantalla (idEmpresa, idRestaurante, idTPV, idTicket, idLinea, idImpresora, idArticulo, Descripcion,
                        idTipoPlato, Cantidad, CantidadMarchado, Marcado, HoraMarcado, idEmpleadoMarchado, Servido) values
                (1, 1, 1, 801, 1, 1, 10, 'Sopa', 1, 3, 1, 0, null, null, null), (1, 1, 1, 801, 1, 2, 10, 'Sopa', 1, 3, 1, 0, null, null, null),
                (1, 1, 1, 801, 2, 1, 11, 'Croquetas', 2, 2, 0, 0, null, null, null), (1, 1, 1, 801, 3, 1, 12, 'Flan', 3, 1, null, null, null, null, null),
                (1, 1, 1, 801, 4, 0, 13, 'Pan', 3, 1, null, 0, null, null, null), (1, 1, 1, 802, 1, 1, 12, 'Flan', 3, 1, null, 0, null, null, null),
                (1, 1, 1, 801, 5, 1, 14, 'Vino', 2, 2, 2, 1, '2026-12-13 13:05:00', 803, 0),
                (1, 1, 1, 801, 6, 1, 15, 'Merluza', 1, 1, 1, 1, '2026-12-13 13:10:00', 804, 1)");
        }

        [Fact]
        public void Listas_de_marchar_y_de_servir_con_los_tipos_de_plato()
        {
            Cocina();
            // Soup shows 3 ordered - 1 marched = 2 once, despite two printer rows. Pan and ticket
            // 802 are left out, and the headers follow the order 1, 2, then 0.
            Assert.Equal(new[] { "== ENTRANTES ==", "2 x Croquetas", "== PRIMEROS ==", "2 x Sopa", "== POSTRES ==", "1 x Flan" },
                EnEspanol(ArticulosMarchar.GetArticulosMarchar, _ticket).Select(a => a.Descripcion));
            // Only marched and unserved items can be served: wine qualifies, while hake is already
            // served.
            Assert.Equal(new[] { "== ENTRANTES ==", "2 x Vino" }, EnEspanol(ArticulosMarchar.GetArticulosServir, _ticket).Select(a => a.Descripcion));
        }

        [Fact]
        public void Marchar_pasa_a_la_caja_lo_elegido_de_la_lista()
        {
            Cocina();
            using (var fo = PruebasVB6.FrontOffice.Conectado())
            {
                // Filtering on idArticulo 10 keeps only the soup row, and the call must reach the
                // FrontOffice substitute, which is checked by the start of the logged line.
                ArticulosMarchar.MarcharArticulosACocina(_ticket, 803, EnEspanol(ArticulosMarchar.GetArticulosMarchar, _ticket).Where(a => a.idArticulo == 10).ToList());
                Assert.True(fo.Espera("MarcharArticulosACocina(idTPV:1, idTicket:801, idCamarero:803, articulos_marchar:[{\"Descripcion\":\"2 x Sopa\",\"idArticulo\":10,\"marchar\":1,"));
            }
        }

        [Fact]
        public void Los_marchados_dicen_quien_y_cuando_y_siempre_llevan_cabeceras()
        {
            Cocina();
            ConParametro("PermitirMarcharServirTipoPlato", "0", () =>
            {
                // With PermitirMarcharServirTipoPlato at 0, the list to march carries no entry
                // with idArticulo 0.
                Assert.DoesNotContain(EnEspanol(ArticulosMarchar.GetArticulosMarchar, _ticket), a => a.idArticulo == 0);
                var marchados = EnEspanol(ArticulosMarchar.GetArticulosMarchados, _ticket);
                Assert.Equal(new[] { "== ENTRANTES ==", "2 x Vino", "== PRIMEROS ==", "1 x Merluza" }, marchados.Select(a => a.Descripcion));
                // Header rows have no waiter; item rows take the name of the waiter who marched
                // them, looked up in maecam.
                Assert.Equal(new[] { null, "Ana", null, "Luis" }, marchados.Select(a => a.NombreCamarero));
                // Index 3 is the hake, whose marching time is read back from its central row.
                Assert.Equal(new DateTime(2026, 12, 13, 13, 10, 0), marchados[3].HoraMarcado);
            });
        }

        [Fact]
        public void Sin_servidor_central_las_listas_de_cocina_fallan()
        {
            // With no server address, all four lists throw the same message, and serving throws
            // too.
            ConParametro("IPSERVIDOR", "", () =>
            {
                foreach (var lista in new Func<cabticket, IList<ArticulosMarchar>>[] { ArticulosMarchar.GetArticulosMarchar,
                    ArticulosMarchar.GetArticulosServir, ArticulosMarchar.GetArticulosMarchados, ArticulosMarchar.GetArticulosServidos })
                    Assert.Equal("No hay conexión con el servidor", Assert.Throws<Exception>(() => lista(_ticket)).Message);
                Assert.Throws<Exception>(() => ArticulosMarchar.ServirArticulosCocina(_ticket, 804, new List<ArticulosMarchar>()));
            });
        }

        // Se sirve el vino de entrantes marchado (no el de postres ni el sin marchar): en el central
        // y en la copia del FrontOffice
        [Fact]
        public void Servir_marca_en_el_central_y_en_local_lo_marchado_del_articulo()
        {
            Cocina();
            Central("insert into fo_imppantalla (idEmpresa, idRestaurante, idTPV, idTicket, idLinea, idImpresora, idArticulo, Descripcion, idTipoPlato, Cantidad, Marcado) values " +
                    "(1, 1, 1, 801, 7, 1, 14, 'Vino', 3, 1, 1), (1, 1, 1, 801, 8, 1, 14, 'Vino', 2, 1, 0)");
            // The local copy mirrors them: wine of type 2 marched, type 2 unmarched, and type 3
            // marched.
            Fila("fo_imppantalla", "idTicket = 801", "(idTPV, idTicket, idArticulo, idTipoPlato, Marcado, Servido) values (1, 801, 14, 2, 1, 0), (1, 801, 14, 2, 0, 0), (1, 801, 14, 3, 1, 0)");

            ArticulosMarchar.ServirArticulosCocina(_ticket, 804, EnEspanol(ArticulosMarchar.GetArticulosServir, _ticket).Where(a => a.idArticulo == 14 && a.idTipoPlato == 2).ToList());

            Assert.Equal("5:1:804", LeerCentral("select group_concat(concat(idLinea, ':', Servido, ':', idCamareroServido)) from fo_imppantalla where idArticulo = 14 and Servido = 1"));
            Assert.Equal("1", LeerCentral("select count(*) from fo_imppantalla where date(HoraServido) = curdate()"));
            // Local query: ordered by Marcado desc, then idTipoPlato, the marched type 2 row reads
            // 1:804 and the other two stay 0 with no waiter.
            Assert.Equal("1:804,0:,0:", AccesoDatos.QueryScalar<string>("select string_agg(Servido || ':' || coalesce(idCamareroServido::text, ''), ',' order by Marcado desc, idTipoPlato) from fo_imppantalla where idTicket = 801"));
            var servidos = EnEspanol(ArticulosMarchar.GetArticulosServidos, _ticket);
            Assert.Equal(new[] { "== ENTRANTES ==", "2 x Vino", "== PRIMEROS ==", "1 x Merluza" }, servidos.Select(a => a.Descripcion));
            // Index 1 is the wine, now showing the waiter who served it.
            Assert.Equal("Luis", servidos[1].NombreCamarero);
        }

        // El comandero 77 es el camarero 803; la mesa 4 de la sala 801 tiene el ticket 1-801
        [Fact]
        public void Bloquear_y_desbloquear_la_mesa_en_maemes()
        {
            Fila("camareros", "idCamarero = 803", "(idCamarero, Descripcion, Comandero, Snr) values (803, 'Ana', 'S', 77)");
            Fila("cabticket", "idTPV = 1 and idTicket = 801", "(idTPV, idTicket, idMesa, idSala, Cerrado, idEmpresa, idRestaurante) values (1, 801, 4, 801, 0, 1, 1)");
            Central("insert into maemes (empresa, restaurante, sala, mesa, idTPV, idTicket) values (1, 1, 801, 4, 1, 801)");
            // MariaDB's concat_ws skips NULLs, so after unlocking the text is just "0": idTPVlock
            // 0 with the other two columns empty.
            string mesa = "select concat_ws(':', idTPVlock, idCamareroLock, OrdermanSNRLock) from maemes where sala = 801 and mesa = 4";
            using (var fo = PruebasVB6.FrontOffice.Conectado())
            {
                var ticket = cabticket.Find(1, 801, false);

                // Handheld 77 resolves to waiter 803, which is written to the central lock and to
                // the local idCamareroBloq.
                ticket.BloquearTicket(77);
                Assert.Equal("1:803:77", LeerCentral(mesa));
                Assert.Equal(803, cabticket.Find(1, 801, false).idCamareroBloq);

                ticket.DesBloquearTicket(77);
                Assert.Equal("0", LeerCentral(mesa));
                Assert.Equal(0, cabticket.Find(1, 801, false).idCamareroBloq);
                // Unlocking also exports the ticket to the FrontOffice and asks it to free the
                // table.
                Assert.True(fo.Espera("ExportarTicket(idTPV:1, idTicket:801, restar_stock:False, OrdermanSnr:77, liberar_mesa:S)"));

                // El bloqueo de otro terminal se queda
                Central("update maemes set idTPVlock = 2, idCamareroLock = 9 where sala = 801");
                // A lock held by TPV 2 is left untouched by this terminal's unlock.
                ticket.DesBloquearTicket(77);
                Assert.Equal("2:9", LeerCentral(mesa));
            }
        }

        // En el central: la mesa 7 la tiene el TPV 2 (se importa), la 4 este TPV (no) y el ticket
        // 1-802 de la mesa 8 ya está cerrado (se cierra en local).
        [Fact]
        public void Tickets_abiertos_importa_los_de_otros_terminales_y_cierra_los_cerrados_en_el_central()
        {
            Fila("mesas", "idSala = 801", "(idMesa, idSala, Descripcion) values (4, 801, 'M4'), (7, 801, 'M7'), (8, 801, 'M8')");
            Fila("cabticket", "idTPV = 1 and idTicket in (801, 802)", "(idTPV, idTicket, idMesa, idSala, Cerrado) values (1, 801, 4, 801, 0), (1, 802, 8, 801, 0)");
            Central("insert into maemes (empresa, restaurante, sala, mesa, idTPV, idTicket, idUltTPV) values (1, 1, 801, 4, 1, 801, 1), (1, 1, 801, 7, 2, 9, 2), (1, 1, 801, 8, 1, 802, 1)");
            Central("insert into fo_cabticket (idEmpresa, idRestaurante, idTPV, idTicket, idSala, idMesa, Cerrado) values (1, 1, 1, 801, 801, 4, 0), (1, 1, 2, 9, 801, 7, 0), (1, 1, 1, 802, 801, 8, 1)");
            using (var fo = PruebasVB6.FrontOffice.Conectado())
            {
                // The log written during the call is captured to check the local close message.
                var log = PruebasVB6.ConLog(() => cabticket.GetTicketAbiertos(0, true, 77));

                Assert.True(fo.Espera("ImportarTicket(idTPV:2, idTicket:9, OrdermanSnr:77)"));
                // Salida is scanned under a lock on itself: no ticket of this TPV may be imported.
                lock (fo.Salida) Assert.DoesNotContain(fo.Salida, l => l.Contains("ImportarTicket(idTPV:1"));
                Assert.Contains("Cerrando ticket en local (001-00000802)", log);
                // Ticket 801 stays open locally, and 802 is closed because the central has it
                // closed.
                Assert.Equal("801:0,802:1", AccesoDatos.QueryScalar<string>("select string_agg(idTicket || ':' || Cerrado, ',' order by idTicket) from cabticket where idSala = 801"));
            }
        }

        [Fact]
        public void El_camarero_logueado_se_guarda_en_el_camarero_del_comandero()
        {
            Central("insert into maecam (empresa, restaurante, codigo, usuario, Snr) values (1, 1, 803, 'Ana', '77'), (1, 1, 804, 'Luis', '78'), (2, 1, 805, 'Eva', '77')");
            // Only the row of company 1 with Snr '77' (waiter 803) gets 804; the row of company 2
            // with the same Snr, and 804's own row, stay empty, read as '' through ifnull.
            camareros.actualizaIdCamareroLogueado(77, 804);
            Assert.Equal("803:804,804:,805:", LeerCentral("select group_concat(concat(codigo, ':', ifnull(OrdermanIdCamareroLogueado, '')) order by codigo) from maecam"));
        }
    }
}
