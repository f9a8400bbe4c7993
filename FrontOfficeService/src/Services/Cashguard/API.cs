/*
 * Exposes HTTP GET routes under the "Cashguard" path that forward cash-drawer operations to the
 * shared CashguardSingleton and return JSON. Before each route runs, a hook copies the request
 * values into the _request field and logs the method and URL, so every route reads its terminal
 * id, amount and names from that field. The /test route runs its work on a background task and
 * waits at most 30 seconds for it. The /amountDue, /claim and /unclaim routes catch exceptions and
 * report them as a Resultado with ok false.
 */
using System;
using Nancy;
using Nancy.Hosting.Self;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace FrontOfficeService.Services.Cashguard
{
    public class API : NancyModule
    {
        CashguardSingleton.Parametros _request;
        public API() : base("Cashguard")
        {
            
            // Missing numeric values default to 0 and missing names become empty strings, so the
            // singleton never gets null names. The hook returns the context's current response,
            // and Nancy goes on to the route only while that response is still null.
            this.Before += ctx =>
            {
                _request = new CashguardSingleton.Parametros();
                _request.idTPV = Request.GetValue<int>("idTPV", 0);
                _request.idTPVTicket = Request.GetValue<int>("idTPVTicket", 0);
                _request.idTicket = Request.GetValue<int>("idTicket", 0);
                _request.importe = Request.GetValue<decimal>("importe",0);
                _request.nombreCamarero = Request.GetValue<string>("nombreCamarero");
                if (_request.nombreCamarero == null)
                {
                    _request.nombreCamarero = "";
                }
                _request.nombreTPV = Request.GetValue<string>("nombreTPV");
                if (_request.nombreTPV == null)
                {
                    _request.nombreTPV = "";
                }
                Lantavia.fo.LANTAVIASingleton.Instance.Log(ctx.Request.Method + " " + ctx.Request.Url);
                return ctx.Response;
            };

            

            // Echoes the parsed request values back, which shows what the Before hook read.
            Get["/"] = x =>
            {
                return Response.AsJson(_request);
            };

            // Runs the device test with fixed terminal and waiter names rather than the request's
            // values. The cancellation token is only checked before the test starts, so cancelling
            // does nothing once TestCashguard is running.
            Get["/test"] = x =>
            {
                var resultado = "";
                var tokenSource = new CancellationTokenSource();
                var token = tokenSource.Token;

                // Grab the current time. This will be used to determine if it's time to 
                // timeout.
                var s = Stopwatch.StartNew();

                // Start the task
                var t = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (token.IsCancellationRequested)
                        return;

                    var parametros = new CashguardSingleton.Parametros();
                    parametros.nombreTPV = "TPV";
                    parametros.nombreCamarero = "Camarero 1";

                    resultado = CashguardSingleton.Instance.TestCashguard(parametros);
                }, token);
                
                // in polling-intervals, wait until task finished, or 
                // timeout is reached.
                do
                {
                    // The loop keeps checking the stopwatch until the task ends. After 30000 ms it
                    // sets the timeout message, cancels the token and stops waiting.
                    if (s.ElapsedMilliseconds >= 30 * 1000)
                    {
                        resultado = "Tiempo de espera agotado, el proceso no responde.";
                        tokenSource.Cancel();
                        break;
                    }
                        
                }
                while (!t.IsCompleted && !t.IsCanceled && !t.IsFaulted);

                // Task.Exception is an AggregateException whose own message is generic, so the
                // first inner exception's message replaces it when there is one.
                if (t.IsFaulted)
                {
                    resultado = t.Exception.Message;
                    if (t.Exception.InnerExceptions.Count > 0)
                        resultado = t.Exception.InnerExceptions[0].Message;
                }

                return resultado.ToHtml();
            };

            Get["/init"] = x =>
            {
                // Opens the connection and logs in only as far as still needed, using the
                // request's terminal and waiter names.
                CashguardSingleton.Resultado resultado = CashguardSingleton.Instance.inicializaCashguard(_request.nombreTPV, _request.nombreCamarero);
                return Response.AsJson(resultado);
            };

            Get["/status"] = x =>
            {
                // Returns the live shared status object. If the device is not yet logged in,
                // getStatus first starts it and throws when that fails.
                CashguardSingleton.Status status = CashguardSingleton.Instance.getStatus(_request);
                return Response.AsJson(status);
            };

            Get["/amountDue"] = x =>
            {
                // Any exception thrown by amountDue becomes an ok=false result carrying its
                // message.
                CashguardSingleton.Resultado resultado = null;
                try
                {
                    resultado = CashguardSingleton.Instance.amountDue(_request);
                }
                catch (Exception ex0)
                {
                    resultado = new CashguardSingleton.Resultado();
                    resultado.ok = false;
                    resultado.mensajeError = ex0.Message;
                }
                return Response.AsJson(resultado);
            };

            Get["/claim"] = x =>
            {
                var resultado = new CashguardSingleton.Resultado();
                try
                {
                    // Fails when idTPV is 0 or when another terminal already holds the drawer.
                    // Both cases come back as ok false.
                    CashguardSingleton.Instance.claim(_request.idTPV);
                    resultado.ok = true;
                }
                catch (Exception ex)
                {
                    resultado.ok = false;
                    resultado.mensajeError =  ex.Message;
                }
                return Response.AsJson(resultado);
            };

            Get["/unclaim"] = x =>
            {
                var resultado = new CashguardSingleton.Resultado();
                try
                {
                    // Clears the lock only for the holding terminal. If the device reports a
                    // nonzero amount, it first asks the device to return the money.
                    CashguardSingleton.Instance.unclaim(_request.idTPV);
                    resultado.ok = true;
                }
                catch (Exception ex)
                {
                    resultado.ok = false;
                    resultado.mensajeError =  ex.Message;
                }
                return Response.AsJson(resultado);
            };
        }
    }
}
