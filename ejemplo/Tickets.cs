using System;

namespace Ejemplo
{
    /// <summary>
    /// Abrir mesa, líneas, modificadores, menús, cambio de mesa y cobro en efectivo.
    /// </summary>
    static class Tickets
    {
        public static void Ejecutar()
        {
        }
    }
}
