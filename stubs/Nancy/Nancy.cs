// Stand-in for Nancy 1.x (not served by the package registry here): only the members that the
// project's modules call. Routes are served over System.Net.HttpListener; the modules are found in
// the loaded assemblies that reference this one, and a new module instance answers each request.
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Nancy
{
    /// <summary>
    /// Ruta.Buscar builds every route once, when NancyHost.Start runs, by making one instance of
    /// each module. Each request then goes from the listener thread to Responder, which picks a
    /// route and fills Query and Form, and then to Ruta.Ejecutar, which makes a new module for the
    /// call. This enum has only three codes, while Nancy's HttpStatusCode has the full set of HTTP
    /// statuses.
    /// </summary>
    public enum HttpStatusCode { OK = 200, NotFound = 404, InternalServerError = 500 }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; } = "text/html; charset=utf-8";
        /// <summary>
        /// The body is a string that is sent as UTF-8, where Nancy's Response.Contents is an
        /// Action&lt;Stream&gt; that writes to the output.
        /// </summary>
        public string Contenido { get; set; } = "";
        public static implicit operator Response(HttpStatusCode codigo) { return new Response { StatusCode = codigo }; }
        public static implicit operator Response(string html) { return new Response { Contenido = html }; }
    }

    public interface IResponseFormatter { }

    internal class FormateadorRespuestas : IResponseFormatter { }

    public static class FormatterExtensions
    {
        public static Response AsJson<TModel>(this IResponseFormatter formatter, TModel model, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            return new Response { StatusCode = statusCode, ContentType = "application/json; charset=utf-8", Contenido = JsonConvert.SerializeObject(model) };
        }
    }

    /// <summary>
    /// Query, Form and route captures: a missing name gives null; a present one gives a
    /// DynamicDictionaryValue that converts to the type it is cast or assigned to.
    /// </summary>
    public class DynamicDictionary : DynamicObject, IEnumerable<string>
    {
        private readonly Dictionary<string, object> _valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public dynamic this[string nombre]
        {
            get
            {
                object valor;
                // A name that is not present gives null here, where Nancy gives a
                // DynamicDictionaryValue whose HasValue is false, so code written for this stub
                // may not behave the same under Nancy.
                return _valores.TryGetValue(nombre, out valor) ? new DynamicDictionaryValue(valor) : null;
            }
            set { _valores[nombre] = value; }
        }
        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = this[binder.Name];
            return true;
        }
        public IEnumerator<string> GetEnumerator() { return _valores.Keys.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>Pares nombre=valor de una query string o de un formulario urlencoded.</summary>
        internal static DynamicDictionary DesdeTexto(string texto)
        {
            var diccionario = new DynamicDictionary();
            foreach (string par in texto.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int igual = par.IndexOf('=');
                string nombre = System.Net.WebUtility.UrlDecode(igual < 0 ? par : par.Substring(0, igual));
                diccionario[nombre] = igual < 0 ? "" : System.Net.WebUtility.UrlDecode(par.Substring(igual + 1));
            }
            return diccionario;
        }
    }

    public class DynamicDictionaryValue : DynamicObject
    {
        private readonly object _valor;
        public DynamicDictionaryValue(object valor) { _valor = valor; }

        // (int)valor, string s = valor, T t = valor: a text that is not a T throws FormatException.
        public override bool TryConvert(ConvertBinder binder, out object result)
        {
            Type tipo = Nullable.GetUnderlyingType(binder.Type) ?? binder.Type;
            result = tipo.IsInstanceOfType(_valor) ? _valor : Convert.ChangeType(_valor, tipo, CultureInfo.InvariantCulture);
            return true;
        }
        public static implicit operator string(DynamicDictionaryValue valor) { return valor == null ? null : valor.ToString(); }
        public override string ToString() { return Convert.ToString(_valor, CultureInfo.InvariantCulture); }
    }

    public class Url
    {
        private readonly string _url;
        public Url(string url) { _url = url; }
        public override string ToString() { return _url; }
    }

    public class Request
    {
        public string Method { get; set; }
        public Url Url { get; set; }
        public dynamic Query { get; set; }
        public dynamic Form { get; set; }
    }

    public class NancyContext
    {
        public Request Request { get; set; }
        public Response Response { get; set; }
    }

    public class BeforePipeline
    {
        private readonly List<Func<NancyContext, Response>> _pasos = new List<Func<NancyContext, Response>>();
        public static BeforePipeline operator +(BeforePipeline pipeline, Func<NancyContext, Response> item)
        {
            pipeline._pasos.Add(item);
            return pipeline;
        }
        // The first step that returns a response ends the request before the route runs.
        internal Response Ejecutar(NancyContext contexto)
        {
            foreach (var paso in _pasos)
            {
                Response respuesta = paso(contexto);
                if (respuesta != null) return respuesta;
            }
            return null;
        }
    }

    public class AfterPipeline
    {
        private readonly List<Action<NancyContext>> _pasos = new List<Action<NancyContext>>();
        public static AfterPipeline operator +(AfterPipeline pipeline, Action<NancyContext> item)
        {
            pipeline._pasos.Add(item);
            return pipeline;
        }
        internal void Ejecutar(NancyContext contexto) { foreach (var paso in _pasos) paso(contexto); }
    }

    public class RouteBuilder
    {
        internal readonly Dictionary<string, Func<dynamic, dynamic>> Rutas = new Dictionary<string, Func<dynamic, dynamic>>();
        public Func<dynamic, dynamic> this[string path]
        {
            set { Rutas[path] = value; }
        }
    }

    public abstract class NancyModule
    {
        protected NancyModule() : this("") { }
        protected NancyModule(string modulePath)
        {
            ModulePath = modulePath;
            Get = new RouteBuilder();
            Post = new RouteBuilder();
            Before = new BeforePipeline();
            After = new AfterPipeline();
            Response = new FormateadorRespuestas();
        }
        public string ModulePath { get; }
        public RouteBuilder Get { get; }
        public RouteBuilder Post { get; }
        public BeforePipeline Before { get; set; }
        public AfterPipeline After { get; set; }
        public Request Request { get; set; }
        public IResponseFormatter Response { get; }

        internal RouteBuilder Rutas(string metodo)
        {
            if (metodo == "GET") return Get;
            if (metodo == "POST") return Post;
            return null;
        }
    }

    /// <summary>
    /// One route of one module: the module's type, the method, the path as the module wrote it and
    /// the expression that matches a request path ({name} captures one segment).
    /// </summary>
    internal class Ruta
    {
        public Type Modulo;
        public string Metodo;
        public string Patron;
        public Regex Expresion;

        public static List<Ruta> Buscar()
        {
            string nancy = typeof(NancyModule).Assembly.GetName().Name;
            var rutas = new List<Ruta>();
            foreach (Assembly ensamblado in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!ensamblado.GetReferencedAssemblies().Any(n => n.Name == nancy)) continue;
                foreach (Type tipo in ensamblado.GetTypes())
                {
                    // A module without a public parameterless constructor is skipped here, whereas
                    // Nancy builds modules through its container and can inject constructor
                    // arguments.
                    if (tipo.IsAbstract || !typeof(NancyModule).IsAssignableFrom(tipo) || tipo.GetConstructor(Type.EmptyTypes) == null) continue;
                    var modulo = (NancyModule)Activator.CreateInstance(tipo);
                    foreach (string metodo in new[] { "GET", "POST" })
                        foreach (string patron in modulo.Rutas(metodo).Rutas.Keys)
                            rutas.Add(new Ruta { Modulo = tipo, Metodo = metodo, Patron = patron, Expresion = ExpresionDe(modulo.ModulePath, patron) });
                }
            }
            return rutas;
        }

        static Regex ExpresionDe(string rutaModulo, string patron)
        {
            string ruta = Normalizar("/" + (rutaModulo ?? "").Trim('/') + "/" + patron.TrimStart('/'));
            // Only plain {name} segments are turned into captures. The constraints, optional parts
            // and regex segments that Nancy supports are matched here as literal text.
            string expresion = Regex.Replace(Regex.Escape(ruta), @"\\\{(\w+)}", "(?<$1>[^/]+)");
            return new Regex("^" + expresion + "$", RegexOptions.IgnoreCase);
        }

        public static string Normalizar(string ruta)
        {
            ruta = Regex.Replace(ruta, "/+", "/").TrimEnd('/');
            return ruta == "" ? "/" : ruta;
        }

        /// <summary>
        /// Runs the request on a new instance of the module: Before, the route (unless Before
        /// answered), After.
        /// </summary>
        public Response Ejecutar(Request peticion, Match encaje)
        {
            var modulo = (NancyModule)Activator.CreateInstance(Modulo);
            modulo.Request = peticion;
            var contexto = new NancyContext { Request = peticion };
            contexto.Response = modulo.Before.Ejecutar(contexto);
            if (contexto.Response == null)
            {
                var parametros = new DynamicDictionary();
                foreach (string nombre in Expresion.GetGroupNames().Where(g => !char.IsDigit(g[0])))
                    parametros[nombre] = Uri.UnescapeDataString(encaje.Groups[nombre].Value);
                object resultado = modulo.Rutas(Metodo).Rutas[Patron](parametros);
                if (resultado is HttpStatusCode) contexto.Response = (HttpStatusCode)resultado;
                else if (resultado is string) contexto.Response = (string)resultado;
                else contexto.Response = (Response)resultado;
            }
            modulo.After.Ejecutar(contexto);
            return contexto.Response;
        }
    }
}

namespace Nancy.Hosting.Self
{
    using System.Threading;

    public class NancyHost
    {
        private readonly Uri[] _direcciones;
        private System.Net.HttpListener _escucha;

        public NancyHost(params Uri[] baseUris) { _direcciones = baseUris; }

        public void Start()
        {
            List<Ruta> rutas = Ruta.Buscar();
            var escucha = new System.Net.HttpListener();
            foreach (Uri direccion in _direcciones) escucha.Prefixes.Add(direccion.ToString().TrimEnd('/') + "/");
            escucha.Start();
            _escucha = escucha;
            new Thread(() => Escuchar(escucha, rutas)) { IsBackground = true, Name = "NancyHost" }.Start();
        }

        // A new listener is made on each Start, so Stop and Start again serve once more.
        public void Stop()
        {
            System.Net.HttpListener escucha = _escucha;
            _escucha = null;
            if (escucha != null) escucha.Close();
        }

        static void Escuchar(System.Net.HttpListener escucha, List<Ruta> rutas)
        {
            while (escucha.IsListening)
            {
                System.Net.HttpListenerContext contexto;
                try { contexto = escucha.GetContext(); }
                catch (Exception) { return; }   // Stop closed the listener
                ThreadPool.QueueUserWorkItem(_ => Atender(contexto, rutas));
            }
        }

        static void Atender(System.Net.HttpListenerContext contexto, List<Ruta> rutas)
        {
            Response respuesta;
            try
            {
                respuesta = Responder(contexto.Request, rutas);
            }
            catch (Exception ex)
            {
                respuesta = new Response { StatusCode = HttpStatusCode.InternalServerError, Contenido = System.Net.WebUtility.HtmlEncode(ex.ToString()) };
            }
            try
            {
                byte[] cuerpo = Encoding.UTF8.GetBytes(respuesta.Contenido ?? "");
                contexto.Response.StatusCode = (int)respuesta.StatusCode;
                contexto.Response.ContentType = respuesta.ContentType;
                contexto.Response.ContentLength64 = cuerpo.Length;
                contexto.Response.OutputStream.Write(cuerpo, 0, cuerpo.Length);
                contexto.Response.Close();
            }
            catch (Exception) { }   // the client went away
        }

        static Response Responder(System.Net.HttpListenerRequest peticionHttp, List<Ruta> rutas)
        {
            string metodo = peticionHttp.HttpMethod.ToUpperInvariant();
            string camino = Ruta.Normalizar(peticionHttp.Url.AbsolutePath);
            // The first matching route in the order of discovery wins, while Nancy scores the
            // candidates and picks the most specific one. A GET or POST with no matching path gets
            // 404 here.
            foreach (Ruta ruta in rutas)
            {
                if (ruta.Metodo != metodo) continue;
                Match encaje = ruta.Expresion.Match(camino);
                if (!encaje.Success) continue;

                string formulario = "";
                // Form is filled only from a urlencoded body; a multipart body leaves Form empty,
                // while Nancy parses multipart forms as well.
                if (peticionHttp.HasEntityBody && (peticionHttp.ContentType ?? "").StartsWith("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
                    using (var lector = new StreamReader(peticionHttp.InputStream, peticionHttp.ContentEncoding ?? Encoding.UTF8))
                        formulario = lector.ReadToEnd();
                var peticion = new Request
                {
                    Method = metodo,
                    Url = new Url(peticionHttp.Url.ToString()),
                    Query = DynamicDictionary.DesdeTexto(peticionHttp.Url.Query),
                    Form = DynamicDictionary.DesdeTexto(formulario)
                };
                return ruta.Ejecutar(peticion, encaje);
            }
            return HttpStatusCode.NotFound;
        }
    }
}
