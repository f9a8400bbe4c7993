/*
 * Tests the cash-drawer singleton as the /Cashguard routes use it: initialisation, charging,
 * locking by terminal, a bad serial port, the drawer log and fake mode. Each test installs a fresh
 * CashguardSingleton as the shared Instance and switches Program.Fake off. Dispose stops the
 * drawer and restores the previous Fake value, so tests can change Fake without affecting later
 * ones. Amounts the customer has inserted are read by polling getStatus rather than by waiting on
 * an event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FrontOfficeService;
using FrontOfficeService.Services.Cashguard;
using Lantavia.fo;
using Xunit;

namespace Tests
{
    // Cada prueba usa el cajón como lo usan las rutas de /Cashguard, con un singleton nuevo (servicio
    // recién arrancado), y al acabar lo para como Parar (PararServicio → stopCashguard).
    public class PruebasCashguard : IDisposable
    {
        /// <summary>
        /// Field initialisers run before the constructor body, so this captures Fake before the
        /// constructor clears it, and Dispose can restore it.
        /// </summary>
        private readonly bool fakeAnterior = Program.Fake;
        /// <summary>
        /// Replacing the shared Instance makes any code that goes through
        /// CashguardSingleton.Instance use this same fresh object.
        /// </summary>
        private readonly CashguardSingleton cajon = CashguardSingleton.Instance = new CashguardSingleton();

        /// <summary>
        /// Fake is off so the drawer path is exercised; the fake-mode test turns it back on inside
        /// its own body.
        /// </summary>
        public PruebasCashguard() { Program.Fake = false; }

        public void Dispose()
        {
            // The drawer is stopped before Fake is restored, so it stops in the same mode it ran
            // in.
            cajon.stopCashguard();
            Program.Fake = fakeAnterior;
        }

        /// <summary>
        /// Only the terminal and the amount vary between calls; an amount of 0 is used when only
        /// the status is wanted.
        /// </summary>
        private static CashguardSingleton.Parametros Cobro(int idTPV, decimal importe)
        {
            return new CashguardSingleton.Parametros { idTPV = idTPV, idTPVTicket = 1, idTicket = 5, importe = importe, nombreTPV = "TPV1", nombreCamarero = "Ana" };
        }

        // Espera, como mucho 5 s, a que el cliente haya metido el importe en el cajón.
        private decimal EsperaImporte(decimal importe)
        {
            // Polls every 50 ms for up to 5 s, then reads once more, so on timeout the caller's
            // assert reports the actual amount instead of the loop failing.
            var reloj = Stopwatch.StartNew();
            while (cajon.getStatus(Cobro(1, 0)).importe != importe && reloj.ElapsedMilliseconds < 5000) Thread.Sleep(50);
            return cajon.getStatus(Cobro(1, 0)).importe;
        }

        [Fact]
        public void Init_y_amountDue_dan_importe_introducido_pendiente_y_cambio()
        {
            // The drawer must be initialised and report cash levels before a charge is requested.
            Assert.Equal("Conexión con Cashguard OK", cajon.inicializaCashguard("TPV1", "Ana").mensajeError);
            Assert.NotEmpty(cajon.getStatus(Cobro(1, 0)).levels);
            // The first request for 12.50 has nothing inserted yet, so the whole 12.50 is still
            // pending.
            var pedido = cajon.amountDue(Cobro(1, 12.50m));
            Assert.True(pedido.ok);
            Assert.Equal(12.50m, pedido.importeNecesarioCompletarOperacion);
            Assert.Equal(15m, EsperaImporte(15m));
            // Repeating the same request once 15 is in settles it: pending 0 and change 15 - 12.50
            // = 2.50.
            var cobro = cajon.amountDue(Cobro(1, 12.50m));
            Assert.True(cobro.ok);
            Assert.Equal(15m, cobro.importeIntroducido);
            Assert.Equal(0m, cobro.importeNecesarioCompletarOperacion);
            Assert.Equal(2.50m, cobro.importeCambio);
            // Cobrado: el cajón queda a 0 y libre, sin devolver el dinero al desbloquear.
            Assert.Equal(0m, cobro.status.importe);
            Assert.Equal(0, cobro.status.idTPVClaimed);
        }

        [Fact]
        public void Claim_de_otro_TPV_da_bloqueado_y_sin_TPV_pide_el_codigo()
        {
            // Terminal 1 holds the lock, so a claim by terminal 2 throws, while amountDue reports
            // the same text in mensajeError instead of throwing.
            cajon.claim(1);
            Assert.Equal("El cajón está bloqueado por el TPV 1", Assert.Throws<Exception>(() => cajon.claim(2)).Message);
            Assert.Equal("El cajón está bloqueado por el TPV 1", cajon.amountDue(Cobro(2, 12.50m)).mensajeError);
            // A terminal code of 0 is rejected before the lock is checked.
            Assert.Equal("Es obligatorio indicar el código del TPV que va a bloquear el cajón", Assert.Throws<Exception>(() => cajon.claim(0)).Message);
        }

        [Fact]
        public void Unclaim_con_dinero_introducido_lo_devuelve_al_cliente()
        {
            cajon.inicializaCashguard("TPV1", "Ana");
            cajon.amountDue(Cobro(1, 7.20m));
            Assert.Equal(10m, EsperaImporte(10m));
            cajon.claim(1);
            // Only the terminal that holds the lock may release it; the message names the holder.
            Assert.Equal("El cajón está bloqueado por otro TPV (1)", Assert.Throws<Exception>(() => cajon.unclaim(2)).Message);
            cajon.unclaim(1);
            Assert.Equal(0m, cajon.getStatus(Cobro(1, 0)).importe);
            Assert.Equal(0, cajon.getStatus(Cobro(1, 0)).idTPVClaimed);
        }

        [Fact]
        public void Puerto_cero_da_mensaje_de_puerto_incorrecto()
        {
            // The port parameter is saved and put back in finally, so a failing assert does not
            // leave port 0 for later tests.
            var parametros = LANTAVIASingleton.Instance.Parametros;
            string puerto = parametros.GetValor("PuertoCajonInteligente");
            parametros.SetValor("PuertoCajonInteligente", "0");
            try
            {
                var resultado = cajon.inicializaCashguard("TPV1", "Ana");
                Assert.False(resultado.ok);
                Assert.Equal("El número de puerto serie indicado no es correcto (0)", resultado.mensajeError);
                // La siguiente llamada vuelve a iniciar la conexión, y da el mismo error
                Assert.Equal("El número de puerto serie indicado no es correcto (0)", cajon.inicializaCashguard("TPV1", "Ana").mensajeError);
            }
            finally { parametros.SetValor("PuertoCajonInteligente", puerto); }
        }

        // El log del cajón (RalteVia.log) guarda cada línea, también tras parar el servicio y con
        // llamadas a la vez
        [Fact]
        public void El_log_del_cajon_guarda_todas_las_lineas()
        {
            // Counts lines that contain the marker before and after, so lines already in the file
            // do not matter.
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "RalteVia.log"), linea = "RegisterEventListenersCG -> 0";
            cajon.inicializaCashguard("TPV1", "Ana");
            // The drawer is stopped first, so the lines below are written after the service has
            // stopped.
            cajon.stopCashguard();
            int antes = File.ReadAllLines(log).Count(l => l.Contains(linea));
            var cg = new RalteVia.CashGuardIntegration();
            cg.SetVerboseLogging(true);
            // Four parallel workers times 2000 calls each must add exactly 8000 marker lines.
            Parallel.For(0, 4, i => { short r; string e; for (int n = 0; n < 2000; n++) cg.RegisterEventListenersCG(null, null, null, null, out r, out e); });
            // Logging is stopped before the file is read back.
            cg.StopLogging();
            Assert.Equal(antes + 8000, File.ReadAllLines(log).Count(l => l.Contains(linea)));
        }

        [Fact]
        public void Con_fake_init_responde_ok_sin_cajon()
        {
            // In fake mode, initialisation reports ok with an empty message, and the test reports
            // a COM1 connection without a drawer.
            Program.Fake = true;
            var resultado = cajon.inicializaCashguard("TPV1", "Ana");
            Assert.True(resultado.ok);
            Assert.Equal("", resultado.mensajeError);
            Assert.Equal("Resultado: Conexión con Cashguard correcta en el puerto COM1", cajon.TestCashguard(Cobro(1, 0)));
        }
    }
}
