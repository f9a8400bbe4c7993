using System;
using Lantavia.fo;

namespace Ejemplo
{
    /// <summary>
    /// Ejemplo de uso de las llamadas públicas de Lantavia.fo que no usan ni FrontOfficeService
    /// ni Lantaviafo.exe. Necesita la base de datos y el FrontOffice en marcha (ver README).
    /// </summary>
    static class Program
    {
        static void Main()
        {
            new VB6().addSocketVB6(new SocketsVB6(8089, LANTAVIASingleton.Instance.IP_FrontOffice));
            Tickets.Ejecutar();
            Impresion.Ejecutar();
        }
    }
}
