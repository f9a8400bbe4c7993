/*
 * Serves read-only GET endpoints under the Mobile path that return waiter, table, group, format,
 * article and ticket data as JSON. Each route calls a method on MobileSingleton.Instance and sends
 * the result with status OK. Exceptions are passed to AsJsonException rather than left to escape.
 * A Before hook logs each request's method and URL before the route runs.
 */
using Nancy;

namespace FrontOfficeService.Services.Mobile
{

    public class API : NancyModule
    {
        /// <summary>
        /// The base path prefixes every route, so "/Camareros" is served at /Mobile/Camareros.
        /// </summary>
        public API() : base("Mobile")
        {
            // In Nancy, a non-null response from a Before hook ends the request without running
            // the route. Returning the context's current response lets the route run as long as
            // nothing set a response earlier.
            this.Before += ctx =>
            {
                Lantavia.fo.LANTAVIASingleton.Instance.Log(ctx.Request.Method + " " + ctx.Request.Url);
                return ctx.Response;
            };

            Get["/Camareros"] = x =>
            {
                try
                {
                    return Response.AsJson(MobileSingleton.Instance.getCamareros(), HttpStatusCode.OK);
                }
                catch (System.Exception e)
                {
                    return Response.AsJsonException(e);
                }
            };

            Get["/Mesas"] = x =>
            {
                try
                {
                    return Response.AsJson(MobileSingleton.Instance.getMesas(), HttpStatusCode.OK);
                }
                catch (System.Exception e)
                {
                    return Response.AsJsonException(e);
                }
            };

            Get["/Macrogrupos"] = x =>
            {
                try
                {
                    return Response.AsJson(MobileSingleton.Instance.getMacrogrupos(), HttpStatusCode.OK);
                }
                catch (System.Exception e)
                {
                    return Response.AsJsonException(e);
                }
            };

            Get["/Grupos"] = x =>
            {
                try
                {
                    return Response.AsJson(MobileSingleton.Instance.getGrupos(), HttpStatusCode.OK);
                }
                catch (System.Exception e)
                {
                    return Response.AsJsonException(e);
                }
            };

            Get["/Formatos"] = x =>
            {
                try
                {
                    return Response.AsJson(MobileSingleton.Instance.getFormatos(), HttpStatusCode.OK);
                }
                catch (System.Exception e)
                {
                    return Response.AsJsonException(e);
                }
            };

            Get["/Articulos"] = x =>
            {
                try
                {
                    // Without query parameters, /Mobile/Articulos uses limit 500 and offset 0.
                    // With ?offset=500&limit=100 it uses offset 500 and limit 100.
                    int offset = 0;
                    int limit = 500;

                    if (Request.Query["offset"] != null)
                    {
                        // A value that cannot convert to int throws here and is reported through
                        // the catch below.
                        offset = (int)Request.Query["offset"];
                    }

                    if (Request.Query["limit"] != null)
                    {
                        limit = (int)Request.Query["limit"];
                    }

                    // Arguments go in as limit then offset, the reverse of the order they are
                    // read.
                    return Response.AsJson(MobileSingleton.Instance.getArticulos(limit, offset), HttpStatusCode.OK);
                }
                catch (System.Exception e)
                {
                    return Response.AsJsonException(e);
                }
            };

            Get["/TicketsAbiertos"] = x =>
            {
                try
                {
                    return Response.AsJson(MobileSingleton.Instance.getTicketsAbiertos(), HttpStatusCode.OK);
                }
                catch (System.Exception e)
                {
                    return Response.AsJsonException(e);
                }
            };

            Get["/Ticket/{idTPV}/{idTicket}"] = parameters =>
            {
                try
                {
                    // These conversions only check that both path segments are numeric; the
                    // results are discarded and converted again for the call below. For
                    // /Mobile/Ticket/3/abc the client gets the Spanish message instead of the raw
                    // conversion error.
                    try
                    {
                        int idTPV = (int)parameters.idTPV;
                        int idTicket = (int)parameters.idTicket;
                    }
                    catch (System.Exception)
                    {
                        throw new System.Exception("Los parámetros idTPV e idTicket tienen que ser numéricos");
                    }

                    return Response.AsJson(MobileSingleton.Instance.getTicket((int)parameters.idTPV, (int)parameters.idTicket), HttpStatusCode.OK);
                }
                catch (System.Exception e)
                {
                    return Response.AsJsonException(e);
                }
            };
        }

    }
}
