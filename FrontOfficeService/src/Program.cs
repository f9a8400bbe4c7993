/*
 * Starts a tray-style WinForms host that runs a Nancy HTTP service on localhost and a socket link
 * to the front office, sending all log output to a configuration form. Main reads the command-line
 * flags, builds the form, points the singleton's log and error delegates at it, then creates both
 * endpoints and starts them before entering a form-less message loop. The static formConfig is
 * shared by every method, so it must exist before Cerrar, ReiniciarServicio, Error_Provider or
 * LoggerFomulario is used. Errors reported through the singleton stop the service and restart it
 * up to a fixed count.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using Lantavia.fo;

namespace FrontOfficeService
{
    static class Program
    {
        /// <summary>
        /// Shared by every static method and by LoggerFomulario; it is assigned in Main.
        /// </summary>
        public static FormConfig formConfig;
        /// <summary>
        /// Running count of errors that reach Error_Provider, which uses it to stop restarting
        /// after the third.
        /// </summary>
        public static int numErrores = 0;

        /// <summary>
        /// Each teardown step has its own empty catch, so a failure in one still lets the rest run.
        /// ExitThread ends the Application.Run loop that Main is blocked in.
        /// </summary>
        public static void Cerrar()
        {
            try { formConfig.PararServicio(); }
            catch { }
            try
            {
                formConfig.nancyHost = null;
            }
            catch { }

            try
            {
                formConfig.frontOffice = null;
            }
            catch { }

            Application.ExitThread();
            Application.Exit();
        }

        /// <summary>
        /// Stops and then starts the service. Any exception either call throws synchronously is
        /// swallowed.
        /// </summary>
        public static void ReiniciarServicio()
        {
            try { formConfig.PararServicio(); }
            catch { }

            try { formConfig.IniciaServicioAsync(); }
            catch { }
        }
        /// <summary>
        /// Set to true when an argument contains "fake".
        /// </summary>
        public static bool Fake { get; set; }
        [STAThread]
        static void Main(string[] args)
        {
            if (!ProcessChecker.IsOnlyProcess("FrontOffice Service"))
                return;
            // Flags are matched case-insensitively by substring, so "/INSTALAR" or "install" both
            // turn on installation mode, and a single argument can set several flags.
            foreach (string arg in args)
            {
                if (arg.ToLower().Contains("instal"))
                {
                    LANTAVIASingleton.Instance.ModoInstalacion = true;
                }
                if (arg.ToLower().Contains("fake"))
                {
                    Fake = true;
                }
                if (arg.ToLower().Contains("reg_current_user"))
                {
                    LANTAVIASingleton.Instance.Parametros.setUsarCurrentUser(true);
                }
            }
            //*************************************************************************************
            // ARGUMENTOS PARA NO ENSUCIAR ICSSINGLETON y NO ACOPLAR COSAS DE FORMCONFIG 
            //*************************************************************************************
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Registered before formConfig is built, so errors routed here depend on the form
            // existing by the time they fire.
            LANTAVIASingleton.Instance._errorProvider = new LANTAVIASingleton.delegadoErrorProvider(Error_Provider);

            //*************************************************************************************
            // INICIO DE LOG
            //*************************************************************************************
            formConfig = new FormConfig();

            formConfig.MostrarIcono();

            //*************************************************************************************
            // Pintamos sobre la ventana y sobre el log
            //*************************************************************************************
            formConfig.Log("Iniciando aplicación...");
            if (LANTAVIASingleton.Instance.Parametros.getUsarCurrentUser())
            {
                formConfig.Log("Leyendo parámetros de HKEY_CURRENT_USER...");
            }
            else
            {
                formConfig.Log("Leyendo parámetros de HKEY_LOCAL_MACHINE...");
            }

            // The window stays visible only in installation mode.
            bool ocultarVentana = !LANTAVIASingleton.Instance.ModoInstalacion;

            //*************************************************************************************
            // Ya podemos llamar al log.
            //*************************************************************************************
            LANTAVIASingleton.Instance._log = new LANTAVIASingleton.delegadoLog(formConfig.Log);
            // The form is always shown once. When not in installation mode it is hidden straight
            // after, so it ends up invisible.
            formConfig.Show();
            if (ocultarVentana) formConfig.Hide();

            try
            {
                LANTAVIASingleton.Instance.InicializarActiveRecord();

                // The HTTP host listens on this port at localhost. The front-office socket below
                // uses puertoFo together with the singleton's front-office IP.
                int port = 89;

                int puertoFo = 8089;

                formConfig.Log("Creando servicio en puerto " + port);
                formConfig.nancyHost = new Nancy.Hosting.Self.NancyHost(new Uri("http://localhost:" + port));

                //*************************************************************************************
                // Comunicaciones con el front
                //*************************************************************************************
                formConfig.Log("Creando conexión con Frontoffice ");
                formConfig.frontOffice = new FrontOfficeSocketStarter(puertoFo, LANTAVIASingleton.Instance.IP_FrontOffice);
                
                //*************************************************************************************
                // Iniciar cosas
                //*************************************************************************************
                formConfig.IniciaServicioAsync();
            }
            catch (Exception ex)
            {
                formConfig.Log(ex.ToString());
                // A hidden window is brought back on a startup failure, so the logged exception
                // can be seen.
                if(ocultarVentana) formConfig.Show();
            }

            // Runs with no main form, so only ExitThread or Exit (as in Cerrar) ends the loop.
            Application.Run();
            Application.Exit();
        }

        /// <summary>
        /// Socket failures, whether direct or as the inner exception, go to the normal log, and all
        /// other exceptions go to the error log. The service is then always stopped.
        /// </summary>
        public static void Error_Provider(object sender, Exception e)
        {
            numErrores++;
            if (e is SocketException || e.InnerException is SocketException)
            {
                formConfig.Log("***********************************************************************");
                formConfig.Log("EXCEPTION:\n" + e.ToString());
                formConfig.Log("***********************************************************************");
                formConfig.Log("EXCEPTION:\n" + e.Message);
                formConfig.Log("***********************************************************************");

                if (e.InnerException != null)
                {
                    formConfig.Log("INNER EXCEPTION:\n" + e.InnerException.ToString());
                    formConfig.Log("***********************************************************************");
                    formConfig.Log("ERROR:\n" + e.InnerException.Message);
                    formConfig.Log("***********************************************************************");
                }
            }
            else
            {
                formConfig.LogError("***********************************************************************");
                formConfig.LogError("EXCEPTION:\n" + e.ToString());
                formConfig.LogError("***********************************************************************");
                formConfig.LogError("EXCEPTION:\n" + e.Message);
                formConfig.LogError("***********************************************************************");

                if (e.InnerException != null)
                {
                    formConfig.LogError("INNER EXCEPTION:\n" + e.InnerException.ToString());
                    formConfig.LogError("***********************************************************************");
                    formConfig.LogError("ERROR:\n" + e.InnerException.Message);
                    formConfig.LogError("***********************************************************************");
                }

            }
            formConfig.PararServicio();
            // The count never drops here. Errors one to three lead to a restart, and from the
            // fourth on the service stays stopped. For example, with numErrores at 4 the method
            // returns right after stopping.
            if (numErrores > 3) return;
            // An inner I/O or access-denied error also leaves the service stopped, even within the
            // first three errors.
            if (e.InnerException is System.IO.IOException) return;
            if (e.InnerException is UnauthorizedAccessException) return;

            formConfig.IniciaServicioAsync();
        }
    }

    /// <summary>
    /// Adapts ILogger to the configuration form's log, so Program.formConfig must be set before Log
    /// is called.
    /// </summary>
    public class LoggerFomulario : ILogger
    {
        public void Log(string mensaje)
        {
            Program.formConfig.Log(mensaje);
        }
    }

}
