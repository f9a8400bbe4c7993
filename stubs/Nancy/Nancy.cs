// Stand-in for Nancy 1.x (not served by the package registry here): only the members that the
// project's modules call.
using System;
using System.Collections.Generic;
using System.Dynamic;

namespace Nancy
{
    public enum HttpStatusCode { OK = 200, NotFound = 404, InternalServerError = 500 }

    public class Response
    {
        public HttpStatusCode StatusCode { get; set; } = HttpStatusCode.OK;
        public string ContentType { get; set; } = "text/html";
        public string Contenido { get; set; } = "";
        public static implicit operator Response(HttpStatusCode codigo) { return new Response { StatusCode = codigo }; }
        public static implicit operator Response(string html) { return new Response { Contenido = html }; }
    }

    public interface IResponseFormatter { }

    public static class FormatterExtensions
    {
        public static Response AsJson<TModel>(this IResponseFormatter formatter, TModel model, HttpStatusCode statusCode = HttpStatusCode.OK)
        {
            throw new NotImplementedException();
        }
    }

    public class DynamicDictionary : DynamicObject, IEnumerable<string>
    {
        private readonly Dictionary<string, object> _valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public dynamic this[string nombre]
        {
            get { throw new NotImplementedException(); }
            set { throw new NotImplementedException(); }
        }
        public IEnumerator<string> GetEnumerator() { return _valores.Keys.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Url
    {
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
        public static BeforePipeline operator +(BeforePipeline pipeline, Func<NancyContext, Response> item) { throw new NotImplementedException(); }
    }

    public class AfterPipeline
    {
        public static AfterPipeline operator +(AfterPipeline pipeline, Action<NancyContext> item) { throw new NotImplementedException(); }
    }

    public class RouteBuilder
    {
        public Func<dynamic, dynamic> this[string path]
        {
            set { throw new NotImplementedException(); }
        }
    }

    public abstract class NancyModule
    {
        protected NancyModule() : this("") { }
        protected NancyModule(string modulePath) { }
        public RouteBuilder Get { get; }
        public RouteBuilder Post { get; }
        public BeforePipeline Before { get; set; }
        public AfterPipeline After { get; set; }
        public Request Request { get; set; }
        public IResponseFormatter Response { get; }
    }
}

namespace Nancy.Hosting.Self
{
    public class NancyHost
    {
        public NancyHost(params Uri[] baseUris) { }
        public void Start() { throw new NotImplementedException(); }
        public void Stop() { throw new NotImplementedException(); }
    }
}
