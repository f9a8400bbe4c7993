// Stand-in for the Redsys TPV-PC Latente client library (a card-terminal device): a simulated
// pin pad with only the members that the project calls.
using System;
using System.Text;

namespace ClienteTpvpcLatente
{
    public class ClsTpvpcLatente
    {
        public string Modo { get; set; }
        public static int fnDllParaTpvpcLatente() { throw new NotImplementedException(); }
        public static int fnDllIniTpvpcLatente(string comercio, string terminal, string claveFirma, string confPuerto, string version) { throw new NotImplementedException(); }
        public static int fnDllOperPinPad(string importe, string factura, string tipoOperacion, StringBuilder respuestaXml, int longitud) { throw new NotImplementedException(); }
        public static int fnDllCancelaOperPinPad() { throw new NotImplementedException(); }
    }
}
