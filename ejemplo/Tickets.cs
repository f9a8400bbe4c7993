using System;
using System.Collections.Generic;
using System.Linq;
using Lantavia.fo;
using Lantavia.fo.Tablas;

namespace Ejemplo
{
    /// <summary>
    /// Abrir mesa, líneas, modificadores, menús, cambio de mesa y cobro en efectivo.
    /// Trabaja con sus propios datos (ids 901 a 908, mesas 901 a 903 del punto de venta 901) y, al
    /// empezar, borra los que dejó la vez anterior junto con los tickets de esas mesas.
    /// </summary>
    static class Tickets
    {
        const int Camarero = 901;
        const int Comandero = 9001;   // número de serie del comandero del camarero 902

        public static void Ejecutar()
        {
            Datos();
            cabticket ticket;
            string mensaje;

            Console.WriteLine("== Errores que se comprueban al abrir mesa");
            Parametros parametros = LANTAVIASingleton.Instance.Parametros;
            // The session is reopened right after the call, before anything else, so every later
            // AbrirMesa runs with it open.
            parametros.SetValor("SesionAbierta", "0", @"SOFTWARE\LANTAVIA\FrontOffice\Fecha");
            cabticket.AbrirMesa(901, Camarero, out ticket, out mensaje, Comandero);
            parametros.SetValor("SesionAbierta", "1", @"SOFTWARE\LANTAVIA\FrontOffice\Fecha");
            Console.WriteLine("Sesión cerrada: " + mensaje);
            // Table 999 is not created in Datos.
            cabticket.AbrirMesa(999, Camarero, out ticket, out mensaje, Comandero);
            Console.WriteLine("Mesa 999: " + mensaje);
            // No waiter has serial 9999, unlike 9001.
            cabticket.AbrirMesa(901, Camarero, out ticket, out mensaje, 9999);
            Console.WriteLine("Comandero 9999: " + mensaje);

            Console.WriteLine("== Abrir la mesa 901");
            bool abierta = cabticket.AbrirMesa(901, Camarero, out ticket, out mensaje, Comandero);
            Console.WriteLine("AbrirMesa: " + abierta + " '" + mensaje + "', ticket " + ticket + ", sala " + ticket.idSala + ", punto de venta " + ticket.idPV
                + ", grupo de tarifas " + ticket.GrupoTarifas + ", IVA incluido " + ticket.IVAIncluido + ", descuento por horas " + ticket.Dto);
            int grupo;
            Console.WriteLine("BuscaGrupoTarifas(901): tarifa " + ticket.BuscaGrupoTarifas(901, out grupo) + ", grupo " + grupo + "; BuscaDescuentosHoras: " + ticket.BuscaDescuentosHoras());
            // Table 901 was just opened; table 903 has no ticket yet.
            Console.WriteLine("EstaMesaOcupada(901): " + cabticket.EstaMesaOcupada(901, 901, Comandero) + "; EstaMesaOcupada(903): " + cabticket.EstaMesaOcupada(903, 901, Comandero));
            Console.WriteLine("VerifTicketLock: " + ticket.VerifTicketLock(901, 901, out mensaje, Comandero, Camarero) + " '" + mensaje + "'");

            Console.WriteLine("== Líneas (el pan lo ha puesto AnadeArticulosAutomaticos al abrir)");
            linticket jarra = ticket.AddNuevaLineaTicket(901, 2);
            linticket gintonic = ticket.AddNuevaLineaTicket(902, 1);
            linticket menu = ticket.AddNuevaLineaTicket(904, 1);
            // Article 999 has no row, so the exception is caught and the example goes on.
            try { ticket.AddNuevaLineaTicket(999, 1); }
            catch (Exception e) { Console.WriteLine("Artículo 999: " + e.Message); }
            ticket.saveTicket(Comandero);
            // form_tar maps group 901 with format 902 to tariff 903. A jar costs 4.50, not the
            // 3.00 of tariff 901, so two jars come to 9.00.
            Console.WriteLine("Tarifa de la jarra (formato 902) por BuscaTarifaFormatosPorTicket: " + ticket.BuscaTarifaFormatosPorTicket(902));
            Lineas(ticket);

            Console.WriteLine("== Modificadores de la jarra");
            var sinEspuma = Modificador.TryFind(new Modificador.ModificadorPk { idModificador = 901, idArticulo = 901 });
            var muyFria = Modificador.TryFind(new Modificador.ModificadorPk { idModificador = 902, idArticulo = 901 });
            // InsertaModificador returns the line, which lets the two calls chain.
            jarra.InsertaModificador(sinEspuma).InsertaModificador(muyFria);
            Console.WriteLine("Con dos: " + string.Join(", ", jarra.GetLinModif().Select(m => m.ID.idOrden + " " + m.Descripcion)));
            jarra.BorraModificador(sinEspuma);
            Console.WriteLine("Tras BorraModificador: " + string.Join(", ", jarra.GetLinModif().Select(m => m.ID.idOrden + " " + m.Descripcion)));

            Console.WriteLine("== Combinación: gin-tonic con tónica premium (+1,50)");
            // In tariff 901 the gin-tonic costs 7.00, and the tonic adds the 1.50 passed here.
            gintonic.InsertaCombinacion(903, 1.50m);
            gintonic.CalcularPrecio();
            gintonic.Save();
            Console.WriteLine("Sublíneas: " + string.Join(", ", gintonic.GetLinSubTicket().Select(s => s.ID.idArticuloGenerico + " +" + s.AumentoPrecio)) + "; precio " + gintonic.Precio);

            Console.WriteLine("== Menú del día");
            foreach (TipoPlatos tipo in TipoPlatos.GetTiposPlatos(904))
            {
                LimiteMenus limite = tipo.GetLimiteMenu(904);
                IList<escandallos> platos = escandallos.GetPlatosMenu(904, tipo.idTipoPlato);
                Console.WriteLine(tipo.Descripcion + " (de " + limite.MinArticulos + " a " + limite.MaxArticulos + "): "
                    + string.Join(", ", platos.Select(p => p.GetArticuloGenerico().Descripcion + " +" + p.AumentoPrecio)));
                // One dish per course is picked, because both limit rows have a minimum and
                // maximum of 1.
                menu.AddSubLinTicket(platos[0].ID.idArticuloGenerico, 1, tipo.idTipoPlato, platos[0].AumentoPrecio.GetValueOrDefault());
            }
            // Cambia la merluza por el pollo (+1,00)
            IList<escandallos> segundos = escandallos.GetPlatosMenu(904, 902);
            // The old second is removed before the new one is added, so type 902 stays within its
            // limit of one dish (MinArticulos = MaxArticulos = 1).
            menu.BorraPlatoMenu(segundos[0], 1);
            menu.AddSubLinTicket(segundos[1].ID.idArticuloGenerico, 1, 902, segundos[1].AumentoPrecio.GetValueOrDefault());
            menu.CalcularPrecio();
            menu.Save();
            Console.WriteLine("Sublíneas: " + string.Join(", ", menu.GetLinSubTicket().Select(s => s.ID.idArticuloGenerico + " x" + s.Cantidad + " +" + s.AumentoPrecio)) + "; precio " + menu.Precio);
            Console.WriteLine("Desglose para cocina: " + string.Join(", ", menu.GetLinSubTicket_Desglose().Select(d => d.ID.idArticuloGenerico + " tipo " + d.ID.Tipo_Plato + " grupo " + d.ID.idGrupo + " x" + d.Cantidad)));

            string aviso = "";
            // aviso is passed by ref, so it has to be initialised first.
            Console.WriteLine("PermitirBorrarLinea(jarra): " + jarra.PermitirBorrarLinea(ref aviso, Camarero) + " '" + aviso + "'");

            Console.WriteLine("== cambiaGrupoTarifasYRecalculaPrecios(902), happy hour");
            // Group 902 uses tariff 902, which lists 2.00 for the beer and 5.00 for the gin-tonic.
            // No form_tar row exists for group 902.
            ticket.cambiaGrupoTarifasYRecalculaPrecios(902);
            ticket.Save();   // el cambio de grupo guarda antes de recalcular: se guardan aquí los precios nuevos
            Lineas(ticket);

            Console.WriteLine("== Cambiar de mesa");
            cabticket otro;
            // Occupying table 902 with another ticket makes the first CambiarMesa hit a taken
            // table. Table 903 is still free for the second call.
            cabticket.AbrirMesa(902, Camarero, out otro, out mensaje, Comandero);
            Console.WriteLine("Otro ticket en la mesa 902: " + otro);
            Console.WriteLine("CambiarMesa(902): " + ticket.CambiarMesa(902, out mensaje, Comandero) + " '" + mensaje + "'");
            Console.WriteLine("CambiarMesa(903): " + ticket.CambiarMesa(903, out mensaje, Comandero) + " '" + mensaje + "', ahora en la mesa " + ticket.idMesa);
            // maemes is only rebuilt in Datos when the central is reachable, so it is only read
            // under the same check.
            if (LANTAVIASingleton.Instance.ComCentral())
                Console.WriteLine("maemes en la central: " + string.Join(", ", AccesoDatos.QueryDynamicList("select mesa, idTicket from maemes where empresa=@p0 and restaurante=@p1 and sala=901 order by mesa",
                    AccesoDatos.ConnectionStringBackOffice, LANTAVIASingleton.Instance.Empresa, LANTAVIASingleton.Instance.Restaurante).Select(m => "mesa " + m.mesa + " ticket " + m.idTicket)));

            Console.WriteLine("== Cobrar en efectivo con un billete de 50");
            decimal total = ticket.GetImportePendienteCobro();
            var efectivo = new formaspago { idFormaPago = 901, importe = total };
            // The payment covers the whole pending amount. The change is 50 minus the total; with
            // a total of 32.80 it is 17.20.
            cabticket cobrado = ticket.Cobrar(camareros.GetCamarero(Camarero), new List<formaspago> { efectivo }, Comandero, null, 50 - total, 50);
            Console.WriteLine("Total " + total + ", cerrado " + cobrado.Cerrado + ", cobrado por " + cobrado.idCamareroCobro + ", pendiente " + cobrado.GetImportePendienteCobro());
            int idTPV = ticket.ID.idTPV, idTicket = ticket.ID.idTicket;
            foreach (var c in AccesoDatos.QueryDynamicList("select * from cabCobros where idTPV=@p0 and idTicket=@p1", "", idTPV, idTicket))
                Console.WriteLine("cabCobros: subticket " + c.idSubTicket + ", entrega " + c.Entrega + ", cambio " + c.Cambio + ", método " + c.MetodoPago);
            foreach (var c in AccesoDatos.QueryDynamicList("select * from cobros where idTPV=@p0 and idTicket=@p1", "", idTPV, idTicket))
                Console.WriteLine("cobros: subticket " + c.idSubTicket + " cobro " + c.idSubCobro + ", forma de pago " + c.idFormaPago + ", " + c.Cobro);
            Console.WriteLine("LinCobros: " + string.Join(", ", AccesoDatos.QueryDynamicList("select * from LinCobros where idTPV=@p0 and idTicket=@p1 order by idLinea", "", idTPV, idTicket)
                .Select(l => "línea " + l.idLinea + " x" + l.Cantidad)));
            Console.WriteLine("Pagado por línea: " + string.Join(", ", cobrado.GetLineasTicket(false).Select(l => l.ID.idLinea + ": " + l.pagado + " de " + l.Cantidad)));
            Console.WriteLine("PteEnviar: " + AccesoDatos.QueryScalar<int>("select count(*) from PteEnviar where idTPV=@p0 and idTicket=@p1", 0, "", idTPV, idTicket));
            // The other ticket's id is included so the movements of both tickets are listed.
            foreach (var m in AccesoDatos.QueryDynamicList("select * from movimientos_ticket where idTPV=@p0 and idTicket in (@p1, @p2) order by idMovimiento", "", idTPV, idTicket, otro.ID.idTicket))
                Console.WriteLine("movimientos_ticket: " + m.tipo_movimiento + ", ticket " + m.idTicket + ", mesa " + m.idMesa + " -> " + m.idMesaDestino + ", camarero " + m.idCamarero + ", comandero " + m.comandero);
        }

        static void Lineas(cabticket ticket)
        {
            foreach (linticket l in ticket.GetLineasTicket())
                Console.WriteLine("  línea " + l.ID.idLinea + ": " + l.Cantidad + " x " + l.idArticulo + " a " + l.Precio + " (tarifa " + l.Tarifa + ", formato " + l.formato + ") = " + l.ImporteConIva);
        }

        // Borra lo de la vez anterior y mete los datos del ejemplo
        static void Datos()
        {
            // Child tables go first because each delete finds its rows by joining cabticket on
            // tables 901 to 903. Deleting cabticket first would leave those rows with nothing to
            // match.
            foreach (string tabla in new[] { "linModif", "linsubticket_Desglose", "linsubticket", "linticket", "LinCobros", "cobros", "cabCobros", "PteEnviar", "movimientos_ticket" })
                AccesoDatos.ExecuteNonQuery("delete from " + tabla + " where exists (select * from cabticket c where c.idTPV=" + tabla + ".idTPV and c.idTicket=" + tabla + ".idTicket and c.idMesa between 901 and 903)");
            AccesoDatos.ExecuteNonQuery("delete from cabticket where idMesa between 901 and 903");

            // Las mesas en la central, si hay comunicación con ella
            if (LANTAVIASingleton.Instance.ComCentral())
            {
                string central = AccesoDatos.ConnectionStringBackOffice;
                // Both statements run on the back-office connection, not the local one.
                AccesoDatos.ExecuteNonQuery("delete from maemes where empresa=@p0 and restaurante=@p1 and sala=901", central, LANTAVIASingleton.Instance.Empresa, LANTAVIASingleton.Instance.Restaurante);
                AccesoDatos.ExecuteNonQuery("insert into maemes (empresa, restaurante, sala, mesa) values (@p0, @p1, 901, 901), (@p0, @p1, 901, 902), (@p0, @p1, 901, 903)", central, LANTAVIASingleton.Instance.Empresa, LANTAVIASingleton.Instance.Restaurante);
            }
            Fila("tb_pv", "idPV=901", "(idPV, Descripcion, sala, tarifa, TarifaFestivos, ImprimirTicket, VaPorMesa) values (901, 'Terraza (ejemplo)', 901, 901, 0, 'S', 1)");
            Fila("mesas", "idSala=901", "(idMesa, idSala, Descripcion, idPV) values (901, 901, 'T1', 901), (902, 901, 'T2', 901), (903, 901, 'T3', 901)");
            Fila("camareros", "idCamarero in (901, 902)", "(idCamarero, Descripcion, idPV, Comandero, Snr) values (901, 'Marta (ejemplo)', 901, 'N', null), (902, 'Comandero (ejemplo)', 901, 'S', 9001)");
            // Grupo 901 (tarifa 901), happy hour 902 (tarifa 902); la jarra va a la tarifa 903 en el grupo 901
            Fila("GrupoTarifas", "Grupo in (901, 902)", "(Grupo, PorDefecto, Descripcion, IVA) values (901, 901, 'Terraza', 10), (902, 902, 'Happy hour', 10)");
            Fila("form_tar", "grupo_tarifas=901", "(grupo_tarifas, formato, tarifa) values (901, 902, 903)");
            // Articles 905 to 907 carry dish types 901 and 902, which are the ones the menu's
            // escandallos rows use.
            Fila("articulo_generico", "idArticuloGenerico between 901 and 908", "(idArticuloGenerico, Descripcion, TipoCombinado, Tipo_Plato, IVA, Tipo_Articulo) values "
                + "(901, 'Cerveza', 'N', 0, 10, 'V'), (902, 'Gin-tonic', 'N', 0, 10, 'V'), (903, 'Tónica premium', 'N', 0, 10, 'V'), (904, 'Menú del día', 'M', 0, 10, 'V'), "
                + "(905, 'Sopa', 'N', 901, 10, 'CV'), (906, 'Merluza', 'N', 902, 10, 'CV'), (907, 'Pollo', 'N', 902, 10, 'CV'), (908, 'Pan', 'N', 0, 10, 'V')");
            Fila("formatos", "idArticulo=901", "(idFormato, idArticulo, Descripcion, FormatoDefecto) values (902, 901, 'Jarra', 'S')");
            Fila("tarifas", "idArticulo between 901 and 908", "(idArticulo, tarifa, Precio, IVA, Porcentaje) values "
                + "(901, 901, 3.00, 'S', 10), (901, 902, 2.00, 'S', 10), (901, 903, 4.50, 'S', 10), (902, 901, 7.00, 'S', 10), (902, 902, 5.00, 'S', 10), "
                + "(904, 901, 12.00, 'S', 10), (904, 902, 12.00, 'S', 10), (908, 901, 0.80, 'S', 10), (908, 902, 0.80, 'S', 10)");
            // This row is why the bread (908) appears on the ticket as soon as the table is
            // opened.
            Fila("Art_Automaticos", "idPV=901", "(idPV, idArticulo, Cantidad) values (901, 908, 1)");
            Fila("Modificador", "idArticulo=901", "(idModificador, idArticulo, idGrupo, Descripcion, TextoLibre) values (901, 901, 0, 'Sin espuma', 'N'), (902, 901, 0, 'Muy fría', 'N')");
            Fila("TipoPlatos", "idTipoPlato in (901, 902)", "(idTipoPlato, Descripcion, Orden) values (901, 'Primeros', 1), (902, 'Segundos', 2)");
            Fila("escandallos", "idArticulo=904", "(idArticulo, idArticuloGenerico, AumentoPrecio, Tipo_Plato, Posicion, Mostrar) values "
                + "(904, 905, 0, 901, 1, 1), (904, 906, 0, 902, 1, 1), (904, 907, 1.00, 902, 2, 1)");
            Fila("LimiteMenus", "idArticulo=904", "(idArticulo, idTipoPlato, MinArticulos, MaxArticulos, Automatico) values (904, 901, 1, 1, 'N'), (904, 902, 1, 1, 'N')");
            Fila("formaspago", "idFormaPago=901", "(idFormaPago, Descripcion) values (901, 'Efectivo (ejemplo)')");
        }

        /// <summary>
        /// The where clause must cover every row in the insert. Otherwise a second run hits rows
        /// left from the first one.
        /// </summary>
        static void Fila(string tabla, string donde, string valores)
        {
            AccesoDatos.ExecuteNonQuery("delete from " + tabla + " where " + donde);
            AccesoDatos.ExecuteNonQuery("insert into " + tabla + " " + valores);
        }
    }
}
