using System;
using System.Collections;
using System.Net;

namespace Lantavia.fo
{
    /// <summary>
    /// Cliente TCP de petición/respuesta con una instancia del programa FrontOffice (VB6).
    /// </summary>
    public class SocketsVB6
    {
        public bool _esperar_hasta_estar_conectado = true;
        public bool _zombie = false;
        public bool _tiene_comanderos_asignados { get; set; }
        public bool _ocupado = false;
        public string accion;
        public IDictionary param;
        public IPEndPoint IP { get; private set; }

        public SocketsVB6(int puerto, string ip)
        {
            IP = new IPEndPoint(IPAddress.Parse(ip), puerto);
        }

        public bool estaOcupado() { return _ocupado; }

        public bool esMismaPeticion(string accion, IDictionary param) { throw new NotImplementedException(); }

        public IDictionary EnviaPeticion(string accion, IDictionary param, Action reiniciar) { throw new NotImplementedException(); }
    }
}
