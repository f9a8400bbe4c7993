using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Lantavia.fo;
using Lantavia.fo.Tablas;
using Xunit;

namespace Tests
{
    public class PruebasVB6
    {
        [Fact]
        public void EjecutaInstruccionDotNET_solo_conoce_Prueba()
        {
            // Only the "Prueba" instruction is handled and fills the result. Any other name
            // returns false.
            var vb6 = new VB6();
            DiccionarioNET resultado = null;
            Assert.True(vb6.EjecutaInstruccionDotNET("Prueba", new DiccionarioNET(), ref resultado));
            Assert.NotNull(resultado);
            Assert.False(vb6.EjecutaInstruccionDotNET("Otra", new DiccionarioNET(), ref resultado));
        }

        // El sustituto del FrontOffice como proceso hijo, en puertos que no son los del servicio.
        internal class FrontOffice : IDisposable
        {
            public readonly List<string> Salida = new List<string>();
            readonly Process _proceso;

            public FrontOffice(int puerto)
            {
                string exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../stubs/FrontOffice/bin/Debug/FrontOfficeStandIn.exe"));
                // Output redirection requires UseShellExecute to be false. The port is the only
                // argument.
                _proceso = new Process { StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" " + puerto) { UseShellExecute = false, RedirectStandardOutput = true } };
                // The handler runs on another thread, hence the lock shared with Espera. A null
                // Data marks the end of the stream.
                _proceso.OutputDataReceived += (s, e) => { if (e.Data != null) lock (Salida) Salida.Add(e.Data); };
                _proceso.Start();
                // Without BeginOutputReadLine the OutputDataReceived event never fires.
                _proceso.BeginOutputReadLine();
                Assert.True(Espera("listening"), "El FrontOffice no arranca en " + puerto);
            }

            // En un puerto libre, y conectado a un VB6 nuevo como lo conecta FrontOfficeSocketStarter.
            public static FrontOffice Conectado()
            {
                var libre = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                libre.Start();
                int puerto = ((System.Net.IPEndPoint)libre.LocalEndpoint).Port;
                libre.Stop();
                var fo = new FrontOffice(puerto);
                Assert.True(new VB6().addSocketVB6(new SocketsVB6(puerto, "127.0.0.1")));
                return fo;
            }

            public bool Espera(string texto)
            {
                // The loop runs 100 times with 100 ms pauses, about ten seconds. Any line that
                // contains the text counts, including lines seen earlier.
                for (int i = 0; i < 100; i++)
                {
                    lock (Salida) if (Salida.Any(l => l.Contains(texto))) return true;
                    Thread.Sleep(100);
                }
                return false;
            }

            public void Dispose()
            {
                if (!_proceso.HasExited) _proceso.Kill();
                _proceso.WaitForExit(5000);
            }
        }

        // Las líneas del log de la librería mientras corre la acción.
        internal static List<string> ConLog(Action accion)
        {
            var lineas = new List<string>();
            // The previous delegate is restored in the finally even when the action throws.
            var anterior = LANTAVIASingleton.Instance._log;
            LANTAVIASingleton.Instance._log = t => lineas.Add(t);
            try { accion(); }
            finally { LANTAVIASingleton.Instance._log = anterior; }
            return lineas;
        }

        // Como FrontOfficeSocketStarter: guarda la instancia que contesta al Ping y deja fuera la que no.
        [Fact]
        public void Al_arrancar_solo_se_guardan_las_instancias_que_responden()
        {
            using (var fo = new FrontOffice(18188))
            {
                var vb6 = new VB6();
                bool viva = false, muerta = true;
                var log = ConLog(() =>
                {
                    viva = vb6.addSocketVB6(new SocketsVB6(18188, "127.0.0.1"));
                    // Nothing listens on 18189, so its ping fails and that socket is not added.
                    muerta = vb6.addSocketVB6(new SocketsVB6(18189, "127.0.0.1"));
                });
                Assert.True(viva);
                Assert.False(muerta);
                Assert.Equal(18188, vb6.SocketsVB6.Cast<SocketsVB6>().Single().IP.Port);
                Assert.Contains(log, l => l.StartsWith("ERROR: No se puede conectar con FrontOffice en 127.0.0.1:18189"));
                Assert.True(fo.Espera("[18188] Ping()"));
            }
        }

        // La instrucción lleva el nombre del método que la envía y su respuesta vuelve como IDictionary.
        [Fact]
        public void VerifTicketLock_va_y_vuelve_por_el_FrontOffice()
        {
            using (var fo = new FrontOffice(18188))
            {
                var vb6 = new VB6();
                Assert.True(vb6.addSocketVB6(new SocketsVB6(18188, "127.0.0.1")));
                string mensaje;
                Assert.True(new cabticket().VerifTicketLock(1, 4, out mensaje, 7, 2));
                Assert.Equal("", mensaje);
                Assert.True(fo.Espera("[18188] VerifTicketLock(idSala:1, idMesa:4, OrdermanSnr:7, idCamarero:2)"));
            }
        }

        // Un Orderman se queda en su instancia; si esa instancia muere, pasa a la otra.
        [Fact]
        public void Un_Orderman_sigue_en_su_instancia_hasta_que_muere()
        {
            using (var fo1 = new FrontOffice(18188))
            using (var fo2 = new FrontOffice(18189))
            {
                var vb6 = new VB6();
                Assert.True(vb6.addSocketVB6(new SocketsVB6(18188, "127.0.0.1")));
                Assert.True(vb6.addSocketVB6(new SocketsVB6(18189, "127.0.0.1")));
                var ticket = new cabticket();
                ticket.BuscaTicketServer(1, 7);
                // Both calls for Orderman 7 reach 18188, the first instance registered, and the
                // map keeps it.
                ticket.BuscaTicketServer(2, 7);
                Assert.Equal(18188, vb6.SocketsByOrdermanSnr[7].IP.Port);
                Assert.True(fo1.Espera("idTicket:2, OrdermanSnr:7"));

                fo1.Dispose();
                // The first call after 18188 is killed throws. The next one goes to 18189, returns
                // 4 and moves Orderman 7 there.
                Assert.ThrowsAny<Exception>(() => ticket.BuscaTicketServer(3, 7));
                Assert.Equal(4, ticket.BuscaTicketServer(4, 7));
                Assert.Equal(18189, vb6.SocketsByOrdermanSnr[7].IP.Port);
                Assert.True(fo2.Espera("[18189] BuscaTicketServer(idTicket:4, OrdermanSnr:7)"));
            }
        }

        // Una instancia ocupada solo recibe otra petición si es la misma.
        [Fact]
        public void Una_instancia_ocupada_solo_se_reaprovecha_para_la_misma_peticion()
        {
            var vb6 = new VB6();
            // This socket is marked busy with "Prueba" for idTicket 1. With
            // _esperar_hasta_estar_conectado off, sends do not wait for a connection.
            vb6.SocketsVB6.Add(new SocketsVB6(18188, "127.0.0.1") { _esperar_hasta_estar_conectado = false, _ocupado = true, accion = "Prueba", param = new Hashtable { { "idTicket", 1 } } });
            vb6.SocketsVB6.Add(new SocketsVB6(18189, "127.0.0.1") { _esperar_hasta_estar_conectado = false });
            // Nadie escucha en esos puertos: cada envío falla, pero el log dice a qué instancia fue.
            var log = ConLog(() =>
            {
                // idTicket 2 differs from the busy request, so it goes to the free 18189. idTicket
                // 1 matches and reuses 18188.
                Assert.ThrowsAny<Exception>(() => vb6.EjecutaInstruccionVB6("Prueba", new Hashtable { { "idTicket", 2 } }));
                Assert.ThrowsAny<Exception>(() => vb6.EjecutaInstruccionVB6("Prueba", new Hashtable { { "idTicket", 1 } }));
            });
            Assert.Equal(new[] { "Uso socket libre 18189", "Reaprovecho socket 18188" }, log.Where(l => l.Contains("socket")));
        }

        // Sin instancias no se puede enviar; Log y los errores solo se escriben, y en segundo plano el
        // fallo llega al callback como una petición sin respuesta (null)
        [Fact]
        public void Sin_instancias_no_se_puede_enviar()
        {
            var vb6 = new VB6();
            var e = Assert.ThrowsAny<Exception>(() => vb6.EjecutaInstruccionVB6("Ping", new Hashtable()));
            Assert.Equal("No hay ninguna instancia disponible", e.Message);
            var log = ConLog(() =>
            {
                vb6.Log("Sin FrontOffice");
                // TrhowErrorVB6 only writes an error line to the log, and ConLog would surface any
                // exception it threw.
                vb6.TrhowErrorVB6("Fallo", "Detalle");
            });
            Assert.Contains(log, l => l.StartsWith("EjecutaInstruccionVB6: error(") && l.Contains("mensaje:Fallo"));
            // The response starts non-null, so Assert.Null shows that the callback really set it
            // to null.
            IDictionary respuesta = new Hashtable();
            var hecho = new ManualResetEventSlim();
            vb6.EjecutaInstruccionVB6Async("Ping", new Hashtable(), r => { respuesta = r; hecho.Set(); });
            Assert.True(hecho.Wait(5000));
            Assert.Null(respuesta);
        }
    }
}
