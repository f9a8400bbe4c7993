using System;
using System.Threading;

namespace FrontOfficeService
{
    /// <summary>
    /// Comprueba que no haya otra instancia del programa en marcha.
    /// </summary>
    public static class ProcessChecker
    {
        public static bool IsOnlyProcess(string titulo) { throw new NotImplementedException(); }
    }
}
