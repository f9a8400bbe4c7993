using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Castle.ActiveRecord;

namespace Lantavia.fo
{
    /// <summary>
    /// Estado compartido del FrontOffice .NET: parámetros, log, conexión con el VB6 y acceso a datos.
    /// </summary>
    public class LANTAVIASingleton
    {
        public delegate void delegadoLog(string texto);
        public delegate void delegadoErrorProvider(object sender, Exception e);

        private static LANTAVIASingleton _instance;
        private static readonly object _bloqueoLog = new object();

        public delegadoLog _log;
        public delegadoErrorProvider _errorProvider;

        public static LANTAVIASingleton Instance
        {
            get
            {
                if (_instance == null) new LANTAVIASingleton();
                return _instance;
            }
        }

        /// <summary>
        /// La primera instancia creada queda como Instance y deja preparado el acceso a datos.
        /// </summary>
        public LANTAVIASingleton()
        {
            if (_instance == null)
            {
                _instance = this;
                // Los errores no capturados pasan a _errorProvider (el servicio los usa para reiniciarse).
                AppDomain.CurrentDomain.UnhandledException += (s, e) => AvisarError(s, e.ExceptionObject as Exception);
                TaskScheduler.UnobservedTaskException += (s, e) => { e.SetObserved(); AvisarError(s, e.Exception); };
            }
            Parametros = new Parametros();
            InicializarActiveRecord();
        }

        public Parametros Parametros { get; private set; }
        public VB6 VB6 { get; set; }
        public bool ModoInstalacion { get; set; }
        public int UltimoCamarero { get; set; }

        public int Empresa { get { return AccesoDatos.ToInt(Parametros.EMPRESA); } }
        public int Restaurante { get { return AccesoDatos.ToInt(Parametros.RESTAURANTE); } }
        public int TPV { get { return AccesoDatos.ToInt(Parametros.TPV); } }
        public int SesionActual { get { return Parametros.SesionActual; } }
        public DateTime FechaSesionActual { get { return Parametros.FechaActual; } }

        public string IP_FrontOffice
        {
            get
            {
                string ip = Parametros.GetValor("IP_FrontOffice");
                return ip == "" ? "127.0.0.1" : ip;
            }
        }

        public void Log(string texto)
        {
            if (_log != null) _log(texto);
            else Console.WriteLine(texto);
        }

        /// <summary>
        /// Log de actividad: una línea con fecha en actividad.log, junto al programa.
        /// </summary>
        public void AnadirLog(string texto, int idCamarero)
        {
            string linea = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + idCamarero + "] " + texto + Environment.NewLine;
            lock (_bloqueoLog) File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "actividad.log"), linea);
        }

        /// <summary>
        /// Registra en ActiveRecord todas las clases [ActiveRecord] de esta librería sobre la conexión
        /// del FrontOffice de AccesoDatos. Sólo la primera llamada hace algo; la conexión se crea en
        /// cada operación, con los parámetros de ese momento.
        /// </summary>
        public void InicializarActiveRecord()
        {
            if (ActiveRecordStarter.IsInitialized) return;
            ActiveRecordStarter.Initialize(() => AccesoDatos.CrearConexion(),
                typeof(LANTAVIASingleton).Assembly.GetTypes().Where(t => t.IsDefined(typeof(ActiveRecordAttribute), false)).ToArray());
        }

        void AvisarError(object sender, Exception e)
        {
            if (_errorProvider != null && e != null) _errorProvider(sender, e);
        }

        /// <summary>
        /// Cierto mientras no haya ninguna instancia del FrontOffice conectada.
        /// </summary>
        public bool FrontOfficeIniciando()
        {
            return VB6 == null || VB6.SocketsVB6 == null || VB6.SocketsVB6.Count == 0;
        }

        /// <summary>
        /// Hay comunicación con el servidor central (el BackOffice) cuando IPSERVIDOR tiene su
        /// dirección; es la misma para todos los terminales y tipos de comunicación.
        /// </summary>
        public bool ComCentral(int deviceSerialNumber = 0)
        {
            return Parametros.IPSERVIDOR != "";
        }

        /// <summary>
        /// Cadena de conexión (MySqlConnector) con la base de datos MySQL del BackOffice en IPSERVIDOR.
        /// </summary>
        public string GetCadenaConexionBackOffice()
        {
            return "Server=" + Parametros.IPSERVIDOR + ";Database=" + Parametros.GetValor("MySQLNombreBBDD") + ";User ID=" + Parametros.GetValor("MySQLUser");
        }

        /// <summary>
        /// Parámetro guardado en la base de datos del FrontOffice (tabla parametros_servidor), no en
        /// el registro; porDefecto si no está o es NULL.
        /// </summary>
        public string GetParametroServidor(string clave, string porDefecto)
        {
            return AccesoDatos.QueryScalar<string>("select valor from parametros_servidor where clave=@p0", porDefecto, "", clave);
        }

        public string getRutaImgsHTTP() { return "http://" + Parametros.IPAPACHE; }

        /// <summary>
        /// Punto de venta del camarero definido como comandero para ese terminal; 0 si no hay.
        /// </summary>
        public int getPuntoVentaComandero(int deviceSerialNumber)
        {
            return AccesoDatos.QueryScalar<int>("select idPV from camareros where Comandero='S' and Snr=@p0", 0, "", deviceSerialNumber);
        }
    }
}
