using System;
using System.Collections;
using System.Linq;
using Lantavia.fo;
using Lantavia.fo.Tablas;
using Xunit;

namespace Tests
{
    // Impresión por el FrontOffice, mensajes y grupos de cocina, camareros y subfamilias. Cada prueba
    // escribe en el TPV 8 y en ids 8xx, que se borran antes y después.
    public class PruebasImpresion : IDisposable
    {
        static readonly string[] Borrar =
        {
            "delete from cabticket where idTPV=8", "delete from linticket where idTPV=8", "delete from linsubticket_Desglose where idTPV=8",
            "delete from camareros where idCamarero between 801 and 899", "delete from TipoPlatos where idTipoPlato between 801 and 899",
            "delete from MensajesCocina where idMensaje between 801 and 899", "delete from maegrupcocina where codigo between 81 and 89",
            "delete from desgrupcocina where codigo between 81 and 89", "delete from articulo_generico where idArticuloGenerico between 801 and 899",
            "delete from desglose where idGrupo=85", "delete from Modificador where idArticulo between 801 and 899",
        };

        public PruebasImpresion() { Dispose(); }

        public void Dispose()
        {
            foreach (string s in Borrar) AccesoDatos.ExecuteNonQuery(s);
        }

        static void Sql(string sql, params object[] parametros) { AccesoDatos.ExecuteNonQuery(sql, "", parametros); }

        // El ticket 8-1 en el punto de venta 3; sus líneas se añaden aparte.
        static cabticket Ticket()
        {
            Sql("insert into cabticket (idTPV, idTicket, idPV, idCliente, Cerrado) values (8, 1, 3, 5, 0)");
            return cabticket.Find(8, 1, false);
        }

        // Lo que hace Cobrar al imprimir por Bluetooth: la respuesta como Hashtable y su Texto.
        [Fact]
        public void ImprimirTicketCobro_llega_al_FrontOffice_y_devuelve_el_texto()
        {
            using (var fo = PruebasVB6.FrontOffice.Conectado())
            {
                var r = (Hashtable)Ticket().ImprimirTicketCobro(7, 2, 1, false, true);
                Assert.Contains("Ticket 008-00000001", (string)r["Texto"]);
                Assert.True(fo.Espera("] ImprimirTicketCobro(idTPV:8, idTicket:1, OrdermanSnr:7, idCliente:5, idFormaPago:2, idSubTicket:1, imprimirSiempre:False, DevolverTextoEnLugarImprimir:True)"));
            }
        }

        // Sólo cuentan las líneas no borradas; el aviso sale antes de llegar al FrontOffice.
        [Fact]
        public void Un_ticket_sin_lineas_vivas_no_se_imprime()
        {
            cabticket ticket = Ticket();
            Sql("insert into linticket (idTPV, idTicket, idLinea, Cantidad, Borrado) values (8, 1, 1, 1, 1)");
            var e = Assert.Throws<Exception>(() => ticket.ImprimirTicketTotal(7, false, 3));
            Assert.Equal("Este ticket no tiene líneas, no puedes imprimirlo.", e.Message);
        }

        [Fact]
        public void Con_PermitirTicketsA0_el_ticket_vacio_se_imprime()
        {
            PruebasCentral.ConParametro("PermitirTicketsA0", "1", () =>
            {
                using (var fo = PruebasVB6.FrontOffice.Conectado())
                {
                    Ticket().ImprimirTicketTotal(7, false, 3);
                    Assert.True(fo.Espera("] ImprimirTicketTotal(idTPV:8, idTicket:1, idCamarero:3, OrdermanSnr:7)"));
                }
            });
        }

        // Con OrdermanUsarSiemprePVSecundario la comanda va al punto de venta secundario; el mensaje lleva el del ticket.
        [Fact]
        public void Cocina_comanda_al_pv_secundario_y_mensaje_con_el_pv_del_ticket()
        {
            PruebasCentral.ConParametro("OrdermanUsarSiemprePVSecundario", "1", () =>
            {
                using (var fo = PruebasVB6.FrontOffice.Conectado())
                {
                    cabticket ticket = Ticket();
                    ticket.ImprimirCocina("marchar", 3, 7);
                    ticket.ImprimirMensajeACocina(801, "Sin sal", 3, 7);
                    Assert.True(fo.Espera("] ImprimirCocina(idTPV:8, idTicket:1, idCamarero:3, evento:marchar, OrdermanSnr:7, forzar_usar_pv_secundario:S)"));
                    Assert.True(fo.Espera("] ImprimirMensajeACocina(idMensaje:801, Mensaje:Sin sal, idTicket:1, idTPV:8, idPV:3, idCamarero:3, OrdermanSnr:7)"));
                }
            });
        }

        // Grupo 81 marchado hace 85 minutos, 82 marchado sin hora, 83 pedido sin marchar (por
        // desglose de menú), 84 sin líneas en el ticket; 805 no es de ningún grupo.
        [Fact]
        public void Mensajes_de_cocina_de_un_ticket()
        {
            Sql("insert into TipoPlatos (idTipoPlato, GrupoCocina) values (801, 81), (802, 82), (803, 83), (804, 84), (811, 81)");
            Sql("insert into MensajesCocina (idMensaje, Texto, idTipoPlatoMarcar) values (801, 'Marchar A', 801), (802, 'Marchar B', 802), (803, 'Marchar C', 803), (804, 'Marchar D', 804), (805, 'Aviso', 0)");
            cabticket ticket = Ticket();
            // La hora del grupo es la del primer plato marchado de cualquiera de sus tipos (801 y 811).
            Sql("insert into linticket (idTPV, idTicket, idLinea, Cantidad, Borrado, Tipo_Plato, ImpresoCocina, HoraImpresionCocina) values " +
                "(8, 1, 1, 1, 0, 811, 1, @p0), (8, 1, 2, 1, 0, 801, 1, @p1), (8, 1, 3, 1, 0, 802, 1, null), (8, 1, 4, 2, 1, 804, 0, null)",
                DateTime.Now.AddMinutes(-85).AddSeconds(-10), DateTime.Now.AddMinutes(-5));
            Sql("insert into linsubticket_Desglose (idTicket, idTPV, idLinea, idArticuloGenerico, ArtRefMenu, Tipo_Plato, idGrupo, Orden, Cantidad, ImpresoCocina) values (1, 8, 5, 800, 0, 803, 0, 0, 1, 0)");

            var mensajes = MensajesCocina.GetMensajesCocina(ticket).Where(m => m.idMensaje > 800 || m.idMensaje == 0);
            Assert.Equal(new[] { "801 (-85m) Marchar A", "802 (*) Marchar B", "803 Marchar C", "805 Aviso", "0 Mensaje manual" },
                mensajes.Select(m => m.idMensaje + " " + m.Texto));
        }

        // Sólo los activos, en el idioma del terminal y por orden; "Por defecto" (0) delante pero sin
        // buscarse por código.
        [Fact]
        public void Grupos_de_cocina_con_el_de_por_defecto()
        {
            int idioma = LANTAVIASingleton.Instance.Parametros.Idioma;
            Sql("insert into maegrupcocina (codigo, orden, situacion) values (81, 2, 'A'), (82, 1, 'A'), (83, 0, 'B')");
            Sql("insert into desgrupcocina (codigo, idioma, nombre) values (81, @p0, 'Fríos'), (82, @p0, 'Plancha'), (83, @p0, 'Baja'), (81, @p1, 'Cold')", idioma, idioma + 1);
            var grupos = GruposCocina.GetGruposCocina(true).Where(g => g.codigo == 0 || g.codigo > 80 && g.codigo < 90);
            Assert.Equal(new[] { "0 Por defecto", "82 Plancha", "81 Fríos" }, grupos.Select(g => g.codigo + " " + g.Descripcion));
            Assert.Equal("Fríos", GruposCocina.getGrupoCocina(81).Descripcion);
            Assert.Equal("No existe el grupo de cocina 0", Assert.Throws<Exception>(() => GruposCocina.getGrupoCocina(0)).Message);
        }

        // Los comanderos (Comandero 'S') se buscan por su número de serie y no salen en la lista de camareros.
        [Fact]
        public void Camareros_y_comanderos()
        {
            Sql("insert into camareros (idCamarero, Descripcion, Comandero, Snr, comandero_impresora_bluetooth) values " +
                "(801, 'Zoe T', 'N', 8001, 'S'), (802, 'Yago T', null, null, null), (803, 'Comandero T', 'S', 8001, 'S')");
            Assert.Equal("Yago T", camareros.GetCamarero(802).Descripcion);
            Assert.Equal(new[] { 802, 801 }, camareros.GetCamareros().Where(c => c.idCamarero > 800 && c.idCamarero < 900).Select(c => c.idCamarero));
            Assert.Equal(803, camareros.GetCamareroOrderman(8001).idCamarero);
            Assert.Null(camareros.GetCamareroOrderman(8002));
            Assert.True(camareros.hayComanderosConImpresoraBluetooth());
        }

        // 801 a la venta; 802 tiene un modificador con TextoLibre nulo (cuenta como 'N'); 803 es un
        // componente; 804 no está en ningún desglose; 805 sólo tiene uno de texto libre y otro sin texto.
        [Fact]
        public void Subfamilia_modificadores_y_articulos_a_la_venta_sin_ellos()
        {
            Sql("insert into articulo_generico (idArticuloGenerico, Descripcion, Tipo_Articulo, Subfamilia) values (801, 'A', 'V', 85), (802, 'B', 'V', 85), (803, 'C', 'C', 85), (804, 'D', 'V', 85), (805, 'E', 'CV', 85), (806, 'F', 'V', 86)");
            Sql("insert into desglose (idGrupo, idArticulo, orden) values (85, 801, 1), (85, 802, 2), (85, 803, 3), (85, 805, 4), (85, 806, 5)");
            Sql("insert into Modificador (idModificador, idArticulo, idGrupo, Descripcion, TextoLibre) values (1, 802, 0, 'Poco hecho', null), (2, 805, 0, 'Nota', 'S'), (3, 805, 0, '', 'N'), (4, 806, 0, 'Sin hielo', 'N')");
            var sub = new maesub { ID = new maesub.maesubPk { empresa = 1, codigo = 85 } };
            Assert.Equal(new[] { "802 1", "805 2", "805 3" }, sub.Modificadores.Select(m => m.ID.idArticulo + " " + m.ID.idModificador));
            Assert.Equal(new[] { 801, 805 }, sub.ArticulosALaVentaSinModificadores.Select(a => a.idArticuloGenerico).OrderBy(i => i));
        }
    }
}
