// Stand-in for the Redsys TPV-PC Latente client library (a card-terminal device): a simulated
// pin pad with only the members that the project calls.
// Return codes are the ones the caller's tables document (TPVPCLatente.cs): fnDllIniTpvpcLatente
// gives -3/-4/-5 for an empty merchant code, terminal or signing key, -8 for no mode, -10/-11 for
// an empty port or version and -20 for a port that is not "COM<n>:..."; fnDllOperPinPad gives -1
// when the library is not initialised and -4 for an amount, invoice or operation type it can't
// read. An operation takes a couple of seconds (the customer presents the card, a simulated one)
// and writes the reply XML of an authorised operation for the amount and invoice given, signed
// with the merchant key; fnDllCancelaOperPinPad or fnDllParaTpvpcLatente during that time end it
// with a reply whose resultado is "Cancelada".
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace ClienteTpvpcLatente
{
    public class ClsTpvpcLatente
    {
        private const int EsperaTarjetaMs = 2000;
        private static readonly object _bloqueo = new object();
        private static string _modo = "", _comercio, _terminal, _clave;
        private static bool _iniciada, _enCurso, _cancelada;
        private static int _pedido;

        public string Modo { get { return _modo; } set { _modo = value ?? ""; } }

        public static int fnDllParaTpvpcLatente()
        {
            lock (_bloqueo)
            {
                _iniciada = false;
                Cancelar();
                return 0;
            }
        }

        public static int fnDllIniTpvpcLatente(string comercio, string terminal, string claveFirma, string confPuerto, string version)
        {
            lock (_bloqueo)
            {
                if (string.IsNullOrEmpty(comercio)) return -3;
                if (string.IsNullOrEmpty(terminal)) return -4;
                if (string.IsNullOrEmpty(claveFirma)) return -5;
                if (_modo == "") return -8;
                if (string.IsNullOrEmpty(confPuerto)) return -10;
                if (string.IsNullOrEmpty(version)) return -11;
                if (!Regex.IsMatch(confPuerto, @"^COM[1-9]\d*:")) return -20;
                _comercio = comercio; _terminal = terminal; _clave = claveFirma;
                _iniciada = true;
                return 0;
            }
        }

        public static int fnDllOperPinPad(string importe, string factura, string tipoOperacion, StringBuilder respuestaXml, int longitud)
        {
            decimal cantidad;
            string comercio, terminal, clave;
            int pedido;
            bool cancelada;
            lock (_bloqueo)
            {
                if (!_iniciada) return -1;
                if (!decimal.TryParse(importe, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out cantidad) || cantidad <= 0
                    || string.IsNullOrEmpty(factura) || tipoOperacion != "PAGO" || respuestaXml == null)
                    return -4;
                _enCurso = true;
                _cancelada = false;
                // The customer presents the card; a cancellation or closing the library cuts it short.
                Monitor.Wait(_bloqueo, EsperaTarjetaMs);
                _enCurso = false;
                cancelada = _cancelada;
                comercio = _comercio; terminal = _terminal; clave = _clave;
                pedido = ++_pedido;
            }

            DateTime ahora = DateTime.Now;
            string resultado = cancelada ? "Cancelada" : "Autorizada";
            string codigo = cancelada ? "" : ((uint)(factura + importe + ahora.Ticks).GetHashCode() % 1000000).ToString("000000");
            string firma;
            using (var sha = SHA1.Create())
                firma = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(importe + factura + comercio + terminal + pedido + resultado + clave))).Replace("-", "");

            string xml = "<Operaciones version=\"6.0\"><resultadoOperacion>"
                + "<tipoPago>" + tipoOperacion + "</tipoPago>"
                + "<importe>" + importe + "</importe>"
                + "<moneda>978</moneda>"
                + "<tarjetaClienteRecibo>************5464</tarjetaClienteRecibo>"
                + "<tarjetaComercioRecibo>************5464</tarjetaComercioRecibo>"
                + "<marcaTarjeta>2</marcaTarjeta><paisTarjeta>724</paisTarjeta><caducidad>0000</caducidad>"
                + "<comercio>" + comercio + "</comercio>"
                + "<terminal>" + terminal + "</terminal>"
                + "<pedido>" + pedido + "</pedido>"
                + "<identificadorRTS>" + ahora.ToString("yyMMddHHmmss") + pedido.ToString("000000") + "</identificadorRTS>"
                + "<factura>" + factura + "</factura>"
                + "<fechaOperacion>" + ahora.ToString("yyyy-MM-dd HH:mm:ss.f", CultureInfo.InvariantCulture) + "</fechaOperacion>"
                + "<estado>" + (cancelada ? "A" : "F") + "</estado>"
                + "<resultado>" + resultado + "</resultado>"
                + "<codigoRespuesta>" + codigo + "</codigoRespuesta>"
                + "<firma>" + firma + "</firma>"
                + "<operacionemv>true</operacionemv>"
                + "<conttrans>" + pedido.ToString("000000") + "</conttrans>"
                + "<idapp>A0000000041010</idapp><etiquetaApp>MASTERCARD</etiquetaApp>"
                + "<codrespauto>" + (cancelada ? "" : "00") + "</codrespauto>"
                + "</resultadoOperacion></Operaciones>";
            respuestaXml.Append(xml);
            return 0;
        }

        public static int fnDllCancelaOperPinPad()
        {
            lock (_bloqueo)
            {
                return Cancelar() ? 0 : -1;
            }
        }

        // Ends the operation in progress, if any (called holding _bloqueo).
        private static bool Cancelar()
        {
            if (!_enCurso) return false;
            _cancelada = true;
            Monitor.PulseAll(_bloqueo);
            return true;
        }
    }
}
