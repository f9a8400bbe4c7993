using System;
using System.Collections.Generic;
using System.Linq;
using Lantavia.fo;
using Lantavia.fo.Tablas;
using Xunit;

namespace Tests
{
    // Tickets como los lleva un comandero: abrir mesa, líneas, modificadores, menús, cambio de mesa y
    // cobro en efectivo, con el FrontOffice sustituto en un puerto libre. Cada prueba mete sus filas
    // (ids 6xx: punto de venta 601, mesas 601 a 603, comandero 6001) y al acabar las borra junto con
    // los tickets de esas mesas.
    public class PruebasTickets : FilasDePrueba
    {
        /// <summary>
        /// Camarero is waiter 601 ('Ana'), and Comandero is the Snr of waiter 602, the row that
        /// links the order terminal to sales point 601.
        /// </summary>
        const int Camarero = 601, Comandero = 6001;
        readonly PruebasVB6.FrontOffice _fo;

        public PruebasTickets()
        {
            _fo = PruebasVB6.FrontOffice.Conectado();

            // Sales point 601 uses tarifa 601. The table fixtures below place all three tables in
            // sala 601 of this sales point.
            Fila("tb_pv", "idPV=601", "(idPV, sala, tarifa, TarifaFestivos, ImprimirTicket) values (601, 601, 601, 0, 'S')");
            Fila("mesas", "idSala=601", "(idMesa, idSala, idPV) values (601, 601, 601), (602, 601, 601), (603, 601, 601)");
            // Waiter 602 has Comandero 'S' and Snr 6001. AbrirMesa with Comandero 6001 finds the
            // sales point through this row; with 6999 it finds none and fails, as the test on
            // missing sales points shows.
            Fila("camareros", "idCamarero in (601, 602)", "(idCamarero, Descripcion, idPV, Comandero, Snr) values (601, 'Ana', 601, 'N', null), (602, 'Comandero', 601, 'S', 6001)");
            Fila("GrupoTarifas", "Grupo=601", "(Grupo, PorDefecto, IVA) values (601, 601, 10)");
            // Rate group 601 sends formato 602 to tarifa 603, so a default-format beer is priced
            // from tarifa 603 and not from the group default 601.
            Fila("form_tar", "grupo_tarifas=601", "(grupo_tarifas, formato, tarifa) values (601, 602, 603)");
            // 601 caña (formato 602, jarra), 602 gin-tonic, 603 tónica, 604 menú con 605 y 606
            Fila("articulo_generico", "idArticuloGenerico between 601 and 606", "(idArticuloGenerico, Descripcion, TipoCombinado, Tipo_Plato, IVA) values "
                + "(601, 'Caña', 'N', 0, 10), (602, 'Gin-tonic', 'N', 0, 10), (603, 'Tónica', 'N', 0, 10), (604, 'Menú', 'M', 0, 10), (605, 'Sopa', 'N', 1, 10), (606, 'Pollo', 'N', 2, 10)");
            // Article 601 has two formats, and only 602 is marked FormatoDefecto 'S'. That is why
            // AddNuevaLineaTicket(601, …) ends up on formato 602.
            Fila("formatos", "idArticulo=601", "(idFormato, idArticulo, FormatoDefecto) values (601, 601, 'N'), (602, 601, 'S')");
            // Beer costs 3.00 in tarifa 601 and 4.50 in tarifa 603, gin-tonic 7.00 and the menu
            // 12.00. Tonic, soup and chicken have no price rows; their cost reaches the lines only
            // through the amounts passed to InsertaCombinacion and AddSubLinTicket.
            Fila("tarifas", "idArticulo between 601 and 606", "(idArticulo, tarifa, Precio, IVA, Porcentaje) values "
                + "(601, 601, 3.00, 'S', 10), (601, 603, 4.50, 'S', 10), (602, 601, 7.00, 'S', 10), (604, 601, 12.00, 'S', 10)");
            Fila("Modificador", "idArticulo=601", "(idModificador, idArticulo, idGrupo, Descripcion) values (601, 601, 3, 'Sin espuma'), (602, 601, 3, 'Muy fría')");
        }

        /// <summary>
        /// Child tables go first because each delete finds its rows through an exists on cabticket.
        /// If cabticket were emptied first, those rows would no longer match and would stay behind.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                foreach (string t in new[] { "linModif", "linsubticket_Desglose", "linsubticket", "linticket", "LinCobros", "cobros", "cabCobros", "PteEnviar", "movimientos_ticket" })
                    AccesoDatos.ExecuteNonQuery("delete from " + t + " where exists (select * from cabticket c where c.idTPV=" + t + ".idTPV and c.idTicket=" + t + ".idTicket and c.idMesa between 601 and 603)");
                AccesoDatos.ExecuteNonQuery("delete from cabticket where idMesa between 601 and 603");
                base.Dispose();
            }
            finally { _fo.Dispose(); }
        }

        static cabticket Abrir(int mesa)
        {
            cabticket ticket;
            string mensaje;
            // mensaje is the failure text of the assertion, so a refused opening reports the
            // reason AbrirMesa gave.
            Assert.True(cabticket.AbrirMesa(mesa, Camarero, out ticket, out mensaje, Comandero), mensaje);
            return ticket;
        }

        static string Movimientos(cabticket t)
        {
            // Each movement becomes "tipo comandero mesa->destino camarero", ordered by
            // idMovimiento and joined with "; ". For example, an opening with no destination table
            // reads "mesa_abierta 6001 601->0 601".
            return string.Join("; ", AccesoDatos.QueryDynamicList("select * from movimientos_ticket where idTPV=@p0 and idTicket=@p1 order by idMovimiento", "", t.ID.idTPV, t.ID.idTicket)
                .Select(m => m.tipo_movimiento + " " + m.comandero + " " + m.idMesa + "->" + m.idMesaDestino + " " + m.idCamarero));
        }

        [Fact]
        public void AbrirMesa_guarda_un_ticket_nuevo_y_anota_el_movimiento()
        {
            // Ticket numbers for TPV 1 below 1000000 are taken in sequence, so the new ticket
            // should be the current maximum plus one.
            int ultimo = AccesoDatos.QueryScalar<int>("select max(idTicket) from cabticket where idTPV=1 and idTicket<1000000");
            cabticket ticket = Abrir(601);
            Assert.Equal(ultimo + 1, ticket.ID.idTicket);
            var guardado = cabticket.Find(ticket.ID.idTPV, ticket.ID.idTicket, false);
            // Cerrado 0 means the ticket is still open. The table, sala and sales point come from
            // the fixtures, and the Tarifa is the 601 of the tb_pv row.
            Assert.Equal(new object[] { 0, 601, 601, 601, 601, 1 }, new object[] { guardado.Cerrado, guardado.idMesa, guardado.idSala, guardado.idPV, guardado.Tarifa, guardado.IVA });
            Assert.Equal(602, guardado.idCamareroBloq);   // el camarero del comandero la tiene cogida
            Assert.Equal("mesa_abierta 6001 601->0 601", Movimientos(ticket));
            Assert.True(_fo.Espera("VerifTicketLock(idSala:601, idMesa:601, OrdermanSnr:6001, idCamarero:601)"));
            Assert.True(_fo.Espera("ExportarTicket(idTPV:1, idTicket:" + ticket.ID.idTicket + ", restar_stock:False, OrdermanSnr:6001, liberar_mesa:N)"));
            Assert.True(cabticket.EstaMesaOcupada(601, 601, Comandero));
            // Volver a abrirla da el mismo ticket
            Assert.Equal(ticket.ID.idTicket, Abrir(601).ID.idTicket);
        }

        [Fact]
        public void AbrirMesa_con_la_sesion_cerrada_no_abre()
        {
            // The session flag lives in the library parameters. The finally restores it so that a
            // failed assertion does not leave other tests with a closed session.
            var p = LANTAVIASingleton.Instance.Parametros;
            cabticket ticket;
            string mensaje;
            p.SetValor("SesionAbierta", "0", @"SOFTWARE\LANTAVIA\FrontOffice\Fecha");
            try { Assert.False(cabticket.AbrirMesa(601, Camarero, out ticket, out mensaje, Comandero)); }
            finally { p.SetValor("SesionAbierta", "1", @"SOFTWARE\LANTAVIA\FrontOffice\Fecha"); }
            Assert.Equal("El programa FrontOffice esta apagado. Enciéndalo, por favor", mensaje);
            // A refused opening must not leave a ticket header behind.
            Assert.Equal(0, AccesoDatos.QueryScalar<int>("select count(*) from cabticket where idMesa=601"));
        }

        [Fact]
        public void AbrirMesa_sin_punto_de_venta_o_con_mesa_que_no_existe()
        {
            cabticket ticket;
            string mensaje;
            // Table 699 has no mesas row, so the table check fails before the sales point is
            // looked up.
            Assert.False(cabticket.AbrirMesa(699, Camarero, out ticket, out mensaje, Comandero));
            Assert.Equal("La mesa seleccionada no existe", mensaje);
            Assert.False(cabticket.AbrirMesa(601, Camarero, out ticket, out mensaje, 6999));
            Assert.Equal("Debe definir el punto de venta del comandero (Camarero definido como comandero)", mensaje);
        }

        [Fact]
        public void AddNuevaLineaTicket_pone_el_precio_de_la_tarifa_del_formato()
        {
            cabticket ticket = Abrir(601);
            // Quantity 2 at the tarifa 603 price of 4.50 gives ImporteConIva 9.00.
            linticket cana = ticket.AddNuevaLineaTicket(601, 2);   // formato por defecto 602: tarifa 603 (form_tar)
            // Gin-tonic has no formatos row, so the price comes from tarifa 601, the PorDefecto of
            // rate group 601.
            linticket gintonic = ticket.AddNuevaLineaTicket(602, 1);   // sin formato: la tarifa por defecto del grupo
            ticket.saveTicket(Comandero);
            var lineas = ticket.GetLineasTicket().ToDictionary(l => l.idArticulo);
            // Lines are numbered in the order they are added: the beer is 1 and the gin-tonic is
            // 2.
            Assert.Equal(new object[] { 1, 602, 603, 4.50m, 9m, 10m }, new object[] { cana.ID.idLinea, lineas[601].formato, lineas[601].Tarifa, lineas[601].Precio, lineas[601].ImporteConIva, lineas[601].IVA });
            Assert.Equal(new object[] { 2, 601, 7m, 7m }, new object[] { gintonic.ID.idLinea, lineas[602].Tarifa, lineas[602].Precio, lineas[602].ImporteConIva });
            // Sin IVA incluido el importe lleva el IVA encima
            ticket.IVAIncluido = false;
            // With IVAIncluido off, the 10% IVA is added on top: 7.00 × 1.10 = 7.70.
            Assert.Equal(7.70m, ticket.AddNuevaLineaTicket(602, 1).ImporteConIva);
        }

        [Fact]
        public void InsertaModificador_numera_y_BorraModificador_quita_el_suyo()
        {
            cabticket ticket = Abrir(601);
            linticket cana = ticket.AddNuevaLineaTicket(601, 1);
            ticket.saveTicket(Comandero);
            // Modificador rows are found by their full key of modifier, article and group. Both
            // belong to group 3 of the beer.
            var sinEspuma = Modificador.TryFind(new Modificador.ModificadorPk { idModificador = 601, idArticulo = 601, idGrupo = 3 });
            var muyFria = Modificador.TryFind(new Modificador.ModificadorPk { idModificador = 602, idArticulo = 601, idGrupo = 3 });
            // InsertaModificador returns the line, which allows the two calls to be chained.
            cana.InsertaModificador(sinEspuma).InsertaModificador(muyFria);
            // idOrden follows insertion order, so the first modifier gets 1 and the second gets 2,
            // each with its group copied from the Modificador.
            Assert.Equal(new[] { "1 601 Sin espuma 3", "2 602 Muy fría 3" }, cana.GetLinModif().Select(m => m.ID.idOrden + " " + m.ID.idModificador + " " + m.Descripcion + " " + m.idGrupoModificador));
            Assert.True(_fo.Espera("AnadirArtAsociadoModificador(idTPV:1, idTicket:" + ticket.ID.idTicket + ", idLinea:1, ArtRefMenu:0, idModificador:602, actualizarLinea:True)"));
            // Only the matching modifier is removed; "Muy fría" keeps its row.
            cana.BorraModificador(sinEspuma);
            Assert.Equal(new[] { "Muy fría" }, cana.GetLinModif().Select(m => m.Descripcion));
        }

        [Fact]
        public void Combinacion_y_menu_suman_al_precio_y_van_a_cocina_por_el_desglose()
        {
            cabticket ticket = Abrir(601);
            linticket gintonic = ticket.AddNuevaLineaTicket(602, 1);
            linticket menu = ticket.AddNuevaLineaTicket(604, 1);
            ticket.saveTicket(Comandero);
            // The 1.50 passed with the tonic is added when the price is recalculated: 7.00 + 1.50
            // = 8.50.
            gintonic.InsertaCombinacion(603, 1.50m);
            gintonic.CalcularPrecio();
            Assert.Equal(8.50m, gintonic.Precio);
            // The menu price becomes 12.00 + 0 + 1.00 = 13.00 after CalcularPrecio.
            menu.AddSubLinTicket(605, 1, 1, 0);
            menu.AddSubLinTicket(606, 1, 2, 1.00m);
            menu.CalcularPrecio();
            Assert.Equal(13m, menu.Precio);
            // The desglose holds one row per dish. Its Tipo_Plato is 1 for soup and 2 for chicken,
            // matching articulo_generico, and its quantity is 1 each.
            Assert.Equal(new[] { "605 1 0 1", "606 2 0 1" }, menu.GetLinSubTicket_Desglose().OrderBy(d => d.ID.idArticuloGenerico)
                .Select(d => d.ID.idArticuloGenerico + " " + d.ID.Tipo_Plato + " " + d.ID.idGrupo + " " + d.Cantidad.Value.ToString("0")));
            // Quitar el pollo deja su sublínea y su desglose a 0
            menu.BorraPlatoMenu(new escandallos { ID = new escandallos.escandallosPk { idArticulo = 604, idArticuloGenerico = 606 } }, 1);
            // The chicken sublínea is kept with quantity 0 and is not deleted.
            Assert.Equal(0m, menu.GetLinSubTicket(606).Single().Cantidad);
            Assert.Equal(0m, menu.GetLinSubTicket_Desglose(606).Single().Cantidad);
            // Quitar dos sopas repartidas en dos sublíneas deja las dos a 0
            AccesoDatos.ExecuteNonQuery("insert into linsubticket (idTicket, idTPV, idLinea, idArticuloGenerico, ArtRefMenu, Cantidad) values (@p0, @p1, @p2, 605, 1, 1)", "", menu.ID.idTicket, menu.ID.idTPV, menu.ID.idLinea);
            menu.BorraPlatoMenu(new escandallos { ID = new escandallos.escandallosPk { idArticulo = 604, idArticuloGenerico = 605 } }, 2);
            Assert.Equal(new[] { 0m, 0m }, menu.GetLinSubTicket(605).Select(l => l.Cantidad.Value));
        }

        // Sin grupo de tarifas en el ticket ni tarifa para el formato, se toma la tarifa por defecto
        // del grupo del punto de venta
        [Fact]
        public void BuscaTarifaFormatosPorTicket_sin_grupo_usa_el_del_punto_de_venta()
        {
            // An extra group, 600, with default 699. The result must still be 601, so this group
            // must not be the one chosen.
            Fila("GrupoTarifas", "Grupo=600", "(Grupo, PorDefecto, IVA) values (600, 699, 10)");
            cabticket ticket = Abrir(601);
            // With no rate group on the ticket, the lookup has to fall back to the sales point.
            ticket.GrupoTarifas = 0;
            Assert.Equal(601, ticket.BuscaTarifaFormatosPorTicket(601));
        }

        // La cuenta de la mesa 601 está recogida en el ticket de la mesa 603 de otra sala: abrir la
        // 601 da ese ticket
        [Fact]
        public void AbrirMesa_con_la_cuenta_recogida_en_otra_sala_da_ese_ticket()
        {
            // Ticket 699002 on table 601 points through idUnTicket and idUnTPV to ticket 699001,
            // which sits on table 603 of sala 602.
            Fila("cabticket", "idTPV=1 and idTicket in (699001, 699002)", "(idTPV, idTicket, idMesa, idSala, idPV, Cerrado, idUnTicket, idUnTPV) values "
                + "(1, 699001, 603, 602, 601, 0, 0, 0), (1, 699002, 601, 601, 601, 0, 699001, 1)");
            Assert.Equal(699001, Abrir(601).ID.idTicket);
        }

        [Fact]
        public void CambiarMesa_no_va_a_una_ocupada_y_anota_el_cambio()
        {
            cabticket ticket = Abrir(601);
            Abrir(602);
            string mensaje;
            Assert.False(ticket.CambiarMesa(602, out mensaje, Comandero));
            Assert.Equal("La mesa 602 está ocupada", mensaje);
            Assert.True(ticket.CambiarMesa(603, out mensaje, Comandero));
            Assert.Equal(603, cabticket.Find(ticket.ID.idTPV, ticket.ID.idTicket, false).idMesa);
            // The move is logged as a second movement from 601 to 603, with the comandero and
            // waiter values shown, not those of the opening.
            Assert.Equal("mesa_abierta 6001 601->0 601; mesa_cambiada 99999 601->603 0", Movimientos(ticket));
            // A table change exports with liberar_mesa:S, unlike the opening export, which uses N.
            Assert.True(_fo.Espera("ExportarTicket(idTPV:1, idTicket:" + ticket.ID.idTicket + ", restar_stock:False, OrdermanSnr:6001, liberar_mesa:S)"));
        }

        [Fact]
        public void Cobrar_en_efectivo_todo_lo_pendiente_cierra_el_ticket()
        {
            cabticket ticket = Abrir(601);
            // Two beers at 4.50 plus one gin-tonic at 7.00 make 16.00 in total.
            ticket.AddNuevaLineaTicket(601, 2);
            ticket.AddNuevaLineaTicket(602, 1);
            ticket.saveTicket(Comandero);
            linticket cana = ticket.GetLineasTicket().First(l => l.idArticulo == 601);
            // Una caña primero: el ticket sigue abierto
            var pagado = ticket.Cobrar(camareros.GetCamarero(Camarero), new List<formaspago> { new formaspago { idFormaPago = 1, importe = 4.50m } }, Comandero, new Dictionary<linticket, decimal> { { cana, 1 } });
            Assert.Equal(0, pagado.Cerrado);
            Assert.Equal(11.50m, pagado.GetImportePendienteCobro());
            // The remaining 11.50 is paid with an entrega of 20, leaving 8.50 change (20 − 11.50).
            // With no line dictionary, everything still pending is charged.
            var cobrado = pagado.Cobrar(camareros.GetCamarero(Camarero), new List<formaspago> { new formaspago { idFormaPago = 1, importe = 11.50m } }, Comandero, null, 8.50m, 20);
            Assert.Equal(1, cobrado.Cerrado);
            Assert.Equal(Camarero, cobrado.idCamareroCobro);
            // Only subticket 2 records the change and the amount handed over.
            Assert.Equal(new[] { "2 8.50 20.00 1" }, AccesoDatos.QueryDynamicList("select * from cabCobros where idTicket=@p0 and idSubTicket=2", "", ticket.ID.idTicket).Select(c => c.idSubTicket + " " + c.Cambio.ToString("0.00") + " " + c.Entrega.ToString("0.00") + " " + c.MetodoPago));
            Assert.Equal(new[] { "1 1 1 4.50", "2 1 1 11.50" }, AccesoDatos.QueryDynamicList("select * from cobros where idTicket=@p0 order by idSubTicket", "", ticket.ID.idTicket).Select(c => c.idSubTicket + " " + c.idSubCobro + " " + c.idFormaPago + " " + c.Cobro.ToString("0.00")));
            Assert.Equal(new[] { "1 1 1", "2 1 1", "2 2 1" }, AccesoDatos.QueryDynamicList("select * from LinCobros where idTicket=@p0 order by idSubTicket, idLinea", "", ticket.ID.idTicket).Select(c => c.idSubTicket + " " + c.idLinea + " " + c.Cantidad.ToString("0")));
            Assert.All(cobrado.GetLineasTicket(false), l => Assert.Equal(l.Cantidad, l.pagado));
            // Closing the ticket queues exactly one PteEnviar row.
            Assert.Equal(1, AccesoDatos.QueryScalar<int>("select count(*) from PteEnviar where idTicket=@p0", 0, "", ticket.ID.idTicket));
            Assert.EndsWith("mesa_cerrada 6001 601->0 601", Movimientos(ticket));
            // The expected text stops before the closing parenthesis, so the substring match in
            // Espera accepts any further arguments.
            Assert.True(_fo.Espera("ImprimirTicketCobro(idTPV:1, idTicket:" + ticket.ID.idTicket + ", OrdermanSnr:6001, idCliente:0, idFormaPago:1, idSubTicket:2"));
        }
    }
}
