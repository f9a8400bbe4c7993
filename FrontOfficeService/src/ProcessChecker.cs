using System;
using System.IO;
using System.Threading;

namespace FrontOfficeService
{
    /// <summary>
    /// Comprueba que no haya otra instancia del programa en marcha.
    /// </summary>
    public static class ProcessChecker
    {
        // Se mantiene abierto mientras dure el proceso: el bloqueo se suelta al terminar.
        static FileStream _bloqueo;

        /// <summary>
        /// Bloqueo exclusivo de un fichero del directorio temporal con el nombre del título; con Mono
        /// un Mutex con nombre no se ve desde otros procesos, un bloqueo de fichero sí.
        /// </summary>
        public static bool IsOnlyProcess(string titulo)
        {
            try
            {
                FileStream fichero = new FileStream(Path.Combine(Path.GetTempPath(), titulo + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                try
                {
                    fichero.Lock(0, 1);
                }
                catch (IOException)
                {
                    fichero.Close();
                    throw;
                }
                _bloqueo = fichero;
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
