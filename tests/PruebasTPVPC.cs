using System;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FrontOfficeService;
using FrontOfficeService.Services.TPVPCLatente;
using Lantavia.fo;
using Xunit;

namespace Tests
{
    // Cobro con tarjeta como lo hacen las rutas de /TPVPCLatente (un TPVPCLatente nuevo, como el
    // servicio recién arrancado) con el datáfono simulado o con /fake, y el FrontOffice sustituto en un
    // puerto libre. Ticket 1-761 con dos líneas (2 x 2,00 y 1 x 7,00), camarero 761, forma de pago 761.
    public class PruebasTPVPC : IDisposable
    {
        readonly bool _fakeAnterior = Program.Fake;
        readonly PruebasVB6.FrontOffice _fo;

        public PruebasTPVPC()
        {
            Program.Fake = false;
            _fo = PruebasVB6.FrontOffice.Conectado();
            Borrar();
            Sql("insert into parametros_servidor (clave, valor) values ('tpv_pc_comercio', '999008881'), ('tpv_pc_clave_comercio', 'clave761')");
            Sql("insert into camareros (idCamarero, Descripcion) values (761, 'Ana T')");
            Sql("insert into formaspago (idFormaPago, Descripcion) values (761, 'Tarjeta T')");
            Sql(@"insert into cabticket (idTPV, idTicket, Fecha, idMesa, idSala, idPV, Estado, Cerrado, idCamarero)
                  values (1, 761, getdate(), 2, 1, 1, 0, 0, 761)");
            Sql(@"insert into linticket (idTPV, idTicket, idLinea, idArticulo, Descripcion, Cantidad, Precio, ImporteConIva, Borrado, pagado)
                  values (1, 761, 1, 10, 'Caña', 2, 2, 4, 0, 0), (1, 761, 2, 20, 'Ensalada', 1, 7, 7, 0, 0)");
        }

        public void Dispose()
        {
            Borrar();
            _fo.Dispose();
            Program.Fake = _fakeAnterior;
        }

        static void Borrar()
        {
            foreach (string tabla in new[] { "cabticket", "linticket", "cabCobros", "cobros", "LinCobros", "transacciones_tpv_pc", "PteEnviar" })
                Sql("delete from " + tabla + " where idTicket in (761, 762)");
            Sql("delete from camareros where idCamarero = 761");
            Sql("delete from formaspago where idFormaPago = 761");
            Sql("delete from parametros_servidor");
        }

        static void Sql(string sql) { AccesoDatos.ExecuteNonQuery(sql); }

        // Mono guarda las claves abiertas del registro en una tabla que las compara por nombre: si dos
        // hilos tienen abierta la misma, al cerrarla uno el otro se queda sin valores. Mientras corre el
        // cobro, el estado se lee por una conexión abierta antes, sin leer otra vez los parámetros.
        static int Estado(DbConnection conexion)
        {
            using (var comando = conexion.CreateCommand())
            {
                comando.CommandText = "select Estado from cabticket where idTicket = 761";
                return Convert.ToInt32(comando.ExecuteScalar());
            }
        }

        static string[] Filas(string sql, Func<dynamic, string> fila)
        {
            return AccesoDatos.QueryDynamicList(sql).Select(fila).ToArray();
        }

        static TPVPCLatente.Parametros Cobro(int idTicket)
        {
            return new TPVPCLatente.Parametros { idTPV = 1, idTicket = idTicket, idFormaCobro = 761, idCamarero = 761 };
        }

        // El ticket cobrado: cerrado, desbloqueado, líneas pagadas, cobro por DATAFONO con la transacción.
        void ComprobarCobrado()
        {
            Assert.Equal(new[] { "1 0 761" }, Filas("select * from cabticket where idTicket = 761", t => t.Cerrado + " " + t.Estado + " " + t.idCamareroCobro));
            Assert.Equal(new[] { "2", "1" }, Filas("select * from linticket where idTicket = 761 order by idLinea", l => l.pagado.ToString("0")));
            Assert.Equal(new[] { "1 4" }, Filas("select * from cabCobros where idTicket = 761", c => c.idSubTicket + " " + c.MetodoPago));
            Assert.Equal(new[] { "761 11.00 761 1" }, Filas("select * from cobros where idTicket = 761", c => c.idFormaPago + " " + c.Cobro.ToString("0.00") + " " + c.idCamarero + " " + c.idTransaccion));
            Assert.Equal(new[] { "1 2", "2 1" }, Filas("select * from LinCobros where idTicket = 761 order by idLinea", l => l.idLinea + " " + l.Cantidad.ToString("0")));
            Assert.Equal(new[] { "1 11.00 N" }, Filas("select * from transacciones_tpv_pc where idTicket = 761", t => t.idTransaccion + " " + t.importe.ToString("0.00") + " " + t.finalizado));
            Assert.True(_fo.Espera("ImprimirTicketCobro(idTPV:1, idTicket:761, OrdermanSnr:0, idCliente:0, idFormaPago:761"));
        }

        [Fact]
        public void IniciaCobro_bloquea_paga_el_pendiente_con_el_datafono_cobra_y_desbloquea()
        {
            using var conexion = AccesoDatos.CrearConexion();
            conexion.Open();
            var tpv = new TPVPCLatente();
            var cobro = Task.Run(() => tpv.IniciaCobro(Cobro(761)));
            // Mientras el cliente pasa la tarjeta el ticket está bloqueado (Estado 4).
            var reloj = Stopwatch.StartNew();
            while (Estado(conexion) != 4 && !cobro.IsCompleted && reloj.ElapsedMilliseconds < 5000) Thread.Sleep(20);
            Assert.Equal(4, Estado(conexion));

            var rs = cobro.Result;
            Assert.True(rs.ok, rs.mensajeError);
            Assert.Equal(11m, rs.importe);
            Assert.Contains("<importe>11.00</importe>", rs.RespuestaXML);
            Assert.Contains("<factura>001-00000761</factura>", rs.RespuestaXML);
            Assert.Contains("<comercio>999008881</comercio>", rs.RespuestaXML);
            Assert.True(_fo.Espera("ExportarTicket(idTPV:1, idTicket:761, restar_stock:False, OrdermanSnr:0, liberar_mesa:S)"));
            Assert.True(_fo.Espera("ProcesaRespuestaPagoDatafono(ok:False, mensajeError:, datafonoDesconectado:False, RespuestaXML:<Operaciones"));
            ComprobarCobrado();
        }

        [Fact]
        public void Con_fake_se_cobra_con_la_respuesta_de_ejemplo_sin_datafono()
        {
            Program.Fake = true;
            Sql("delete from parametros_servidor");
            var rs = new TPVPCLatente().IniciaCobro(Cobro(761));
            Assert.True(rs.ok, rs.mensajeError);
            Assert.Contains("<factura>001-00109084-3</factura>", rs.RespuestaXML);
            Assert.Contains("<importe>11.00</importe>", rs.RespuestaXML);
            ComprobarCobrado();
        }

        // Cobrada la tarjeta, una forma de pago sin fila se anota igualmente y el ticket se cierra
        [Fact]
        public void Con_forma_de_pago_desconocida_el_ticket_cobrado_se_cierra()
        {
            Program.Fake = true;
            var cobro = Cobro(761);
            cobro.idFormaCobro = 762;
            var rs = new TPVPCLatente().IniciaCobro(cobro);
            Assert.True(rs.ok, rs.mensajeError);
            Assert.Equal(new[] { "1 0" }, Filas("select * from cabticket where idTicket = 761", t => t.Cerrado + " " + t.Estado));
            Assert.Equal(new[] { "762 11.00" }, Filas("select * from cobros where idTicket = 761", c => c.idFormaPago + " " + c.Cobro.ToString("0.00")));
        }

        // Sin código de comercio el datáfono no se inicia: error -3, el ticket ni se cobra ni queda bloqueado.
        [Fact]
        public void Sin_codigo_de_comercio_da_el_error_menos_3()
        {
            const string error = "No se ha especificado ningún valor en el elemento datosConf/datosComercio/comercio";
            Sql("delete from parametros_servidor where clave = 'tpv_pc_comercio'");
            Assert.Equal("Resultado: " + error, new TPVPCLatente().TestTPVPCLatente());
            var rs = new TPVPCLatente().IniciaCobro(Cobro(761));
            Assert.False(rs.ok);
            Assert.Equal(-3, rs.intError);
            Assert.Equal(error, rs.mensajeError);
            Assert.Equal(new[] { "0 0" }, Filas("select * from cabticket where idTicket = 761", t => t.Cerrado + " " + t.Estado));
        }

        [Fact]
        public void Ticket_desconocido_no_abre_transaccion_y_deja_libre_el_datafono()
        {
            var tpv = new TPVPCLatente();
            var rs = tpv.IniciaCobro(Cobro(762));
            Assert.False(rs.ok);
            Assert.Equal("Ticket no encontrado", rs.mensajeError);
            Assert.False(tpv.Ocupado);
            Assert.Empty(Filas("select * from transacciones_tpv_pc where idTicket = 762", t => ""));
        }

        // Parar el datáfono durante la operación la cancela: el FrontOffice no la da por buena y el
        // ticket queda sin cobrar y desbloqueado.
        [Fact]
        public void PararDatafonoAsincrono_cancela_la_operacion_y_no_cobra()
        {
            var tpv = new TPVPCLatente();
            var cobro = Task.Run(() => tpv.IniciaCobro(Cobro(761)));
            Assert.True(_fo.Espera("ExportarTicket(idTPV:1, idTicket:761"));
            Thread.Sleep(300);
            Assert.True(tpv.PararDatafonoAsincrono().ok);
            var rs = cobro.Result;
            Assert.False(rs.ok);
            Assert.Contains("<resultado>Cancelada</resultado>", rs.RespuestaXML);
            Assert.Equal(new[] { "0 0" }, Filas("select * from cabticket where idTicket = 761", t => t.Cerrado + " " + t.Estado));
            Assert.Equal(new[] { "0", "0" }, Filas("select * from linticket where idTicket = 761 order by idLinea", l => l.pagado.ToString("0")));
        }
    }
}
