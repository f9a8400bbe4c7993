using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Lantavia.fo
{
    /// <summary>
    /// Cliente TCP de petición/respuesta con una instancia del programa FrontOffice (VB6).
    /// Cada petición es una línea con un objeto JSON: {"accion":"Ping","param":{...}}; la respuesta
    /// es otra línea con un objeto JSON con las claves de la respuesta.
    /// </summary>
    public class SocketsVB6
    {
        // Tiempo máximo para conectar cuando hay que esperar a que el FrontOffice esté levantado,
        // y tiempo máximo de espera de cada respuesta.
        const int SEGUNDOS_ESPERA_CONEXION = 30;
        const int SEGUNDOS_ESPERA_RESPUESTA = 60;

        public bool _esperar_hasta_estar_conectado = true;
        public bool _zombie = false;
        public bool _tiene_comanderos_asignados { get; set; }
        public bool _ocupado = false;
        public string accion;
        public IDictionary param;
        public IPEndPoint IP { get; private set; }

        private TcpClient _cliente;
        private StreamReader _lector;
        private StreamWriter _escritor;
        private readonly object _bloqueo = new object();
        // Los textos de la respuesta quedan como texto (sin convertir fechas) y los números con decimales como decimal.
        private static readonly JsonSerializerSettings _formatoRespuesta = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };

        public SocketsVB6(int puerto, string ip)
        {
            IP = new IPEndPoint(IPAddress.Parse(ip), puerto);
        }

        public bool estaOcupado() { return _ocupado; }

        /// <summary>
        /// Misma acción y mismos parámetros que la petición en curso (la clave "accion" que añade VB6 no cuenta).
        /// </summary>
        public bool esMismaPeticion(string accion, IDictionary param)
        {
            IDictionary actual = this.param;
            if (this.accion != accion || actual == null) return false;
            foreach (object c in param.Keys)
                if (!"accion".Equals(c) && !Equals(param[c], actual[c])) return false;
            foreach (object c in actual.Keys)
                if (!"accion".Equals(c) && !param.Contains(c)) return false;
            return true;
        }

        /// <summary>
        /// Envía la instrucción y espera su respuesta. Las peticiones a la misma instancia van de una en una.
        /// Si la conexión no se puede abrir o se pierde, la instancia queda como zombie, se llama a reiniciar
        /// y se lanza la excepción.
        /// </summary>
        public IDictionary EnviaPeticion(string accion, IDictionary param, Action reiniciar)
        {
            lock (_bloqueo)
            {
                try
                {
                    string peticion = JsonConvert.SerializeObject(new { accion = accion, param = param });
                    string linea;
                    try
                    {
                        if (_cliente == null) Conectar();
                        _escritor.WriteLine(peticion);
                        linea = _lector.ReadLine();
                        if (linea == null) throw new IOException("El FrontOffice ha cerrado la conexión");
                    }
                    catch (Exception)
                    {
                        _zombie = true;
                        Cerrar();
                        if (reiniciar != null) reiniciar();
                        throw;
                    }
                    return ToDiccionarioNET(JsonConvert.DeserializeObject<JObject>(linea, _formatoRespuesta));
                }
                finally
                {
                    _ocupado = false;
                }
            }
        }

        private void Conectar()
        {
            DateTime limite = DateTime.Now.AddSeconds(SEGUNDOS_ESPERA_CONEXION);
            while (true)
            {
                TcpClient cliente = new TcpClient();
                try
                {
                    cliente.Connect(IP);
                    cliente.ReceiveTimeout = SEGUNDOS_ESPERA_RESPUESTA * 1000;
                    _cliente = cliente;
                    _lector = new StreamReader(cliente.GetStream(), new UTF8Encoding(false));
                    _escritor = new StreamWriter(cliente.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    return;
                }
                catch (SocketException)
                {
                    cliente.Close();
                    if (!_esperar_hasta_estar_conectado || DateTime.Now > limite) throw;
                    Thread.Sleep(500);
                }
            }
        }

        private void Cerrar()
        {
            if (_cliente != null) _cliente.Close();
            _cliente = null;
        }

        // Los valores vuelven como tipos .NET simples: texto, int (o long si no cabe), decimal y bool.
        private static DiccionarioNET ToDiccionarioNET(JObject respuesta)
        {
            DiccionarioNET d = new DiccionarioNET();
            foreach (var p in respuesta.Properties())
            {
                JValue v = p.Value as JValue;
                object valor = v == null ? (object)p.Value.ToString() : v.Value;
                if (valor is long && (long)valor >= int.MinValue && (long)valor <= int.MaxValue) valor = (int)(long)valor;
                d.Add(p.Name, valor);
            }
            return d;
        }
    }
}
