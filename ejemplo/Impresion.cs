using System;

namespace Ejemplo
{
    /// <summary>
    /// Impresión, mensajes de cocina, camareros y subfamilias.
    /// </summary>
    static class Impresion
    {
        public static void Ejecutar()
        {
        }
    }
}
