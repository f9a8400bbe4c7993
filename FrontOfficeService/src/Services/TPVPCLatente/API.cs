/*
 * Exposes the card-terminal operations as HTTP GET routes under "TPVPCLatente". A Before hook
 * reads idTPV, idTicket, idSubticket, importe, idFormaCobro and idCamarero from the request into
 * _request and records the waiter on the singleton, so every route works on those values. All
 * routes use one process-wide TPVPCLatente, created on first use by the static TpvPcLatente
 * property. /iniciacobro runs a charge and waits for it. /iniciacobroAsync runs the charge on a
 * background task and pushes the outcome through ResultadoDatafonoAsincrono.
 * /PararDatafonoAsincrono stops the terminal, and /test initialises and stops it within a
 * 30-second limit.
 */
using System;
using System.Threading;
using Lantavia.fo;
using Nancy;

namespace FrontOfficeService.Services.TPVPCLatente
{
    public class API : NancyModule
    {
        /// <summary>
        /// Single TPVPCLatente shared by every request and module instance, so its Ocupado flag and
        /// the state of the charge in progress are seen by all routes.
        /// </summary>
        static TPVPCLatente _tpvPcLatente;
        static readonly object _bloqueo = new object();
        public static TPVPCLatente TpvPcLatente
        {
            get
            {
                // The lock makes the null check and the creation one step, so concurrent first
                // requests create only one instance.
                lock (_bloqueo)
                {
                    if (_tpvPcLatente == null)
                    {
                        _tpvPcLatente = new TPVPCLatente();
                    }
                }
                return _tpvPcLatente;
            }
        }

        /// <summary>
        /// Filled by the Before hook for the current request; the route handlers read it after the
        /// hook has run.
        /// </summary>
        TPVPCLatente.Parametros _request;
        
        public API(): base("TPVPCLatente")
        {
			Before += ctx =>
			{                                                
				_request = new TPVPCLatente.Parametros();				
				// Missing query values default to 0; importe is read as a raw string (null when
				// absent) and converted with AccesoDatos.ToNumber.
				_request.idTPV = Request.GetValue( "idTPV",0 );
				_request.idTicket = Request.GetValue("idTicket",0);
				_request.idSubticket = Request.GetValue("idSubticket",0);
                _request.importe = AccesoDatos.ToNumber(Request.GetValue<string>("importe", null));
				_request.idFormaCobro = Request.GetValue<int>("idFormaCobro",0);
                _request.idCamarero =  Request.GetValue<int>("idCamarero", 0);
                LANTAVIASingleton.Instance.UltimoCamarero =_request.idCamarero;
				
				LANTAVIASingleton.Instance.Log(ctx.Request.Method + " " + ctx.Request.Url);
			
				// No route has produced a response yet at this point, so the hook returns what the
				// context holds and Nancy goes on to the matched route.
				return ctx.Response;
			};                
            
			// Echoes the parsed request parameters back as JSON.
			Get["/"]=_=> Response.AsJson<TPVPCLatente.Parametros>( _request );

            Get["/test"] = _ =>
            {
                string resultado = "";
                // The token is only checked before the test body starts; once TestTPVPCLatente is
                // running, cancelling does not interrupt it.
                CancellationTokenSource tokenSource = new CancellationTokenSource();
                CancellationToken token = tokenSource.Token;

                System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
                var task = System.Threading.Tasks.Task.Factory.StartNew(() =>
                {
                    if (token.IsCancellationRequested)
                        return;
                    resultado = TpvPcLatente.TestTPVPCLatente();
                }, token);

                // Polls without pausing until the task completes, is cancelled or faults, or 30000
                // ms pass. On timeout the waiting message replaces any result and the task is left
                // to finish on its own.
                do
                {
                    if (sw.ElapsedMilliseconds>=30000)
                    {
                        resultado = "Tiempo de espera agotado, el proceso no responde.";
                        tokenSource.Cancel();
                        break;
                    }
                } while (!task.IsCompleted && !task.IsCanceled && !task.IsFaulted);

                // Reports the message of the first inner exception when there is one, otherwise
                // the message of the aggregate exception.
                if (task.IsFaulted)
                {
                    resultado = task.Exception.Message;
                    if (task.Exception.InnerExceptions.Count > 0)
                        resultado = task.Exception.InnerExceptions[0].Message;
                }

                return resultado.ToHtml();
            };

            Get["/iniciacobro"] = _ =>
            {
                try
                {
                    // The request waits for the whole charge, including VB6 processing and
                    // collecting the ticket; an exception from IniciaCobro becomes a JSON
                    // exception response.
                    return Response.AsJson<TPVPCLatente.Resultado>(TpvPcLatente.IniciaCobro(_request));
                }
                catch (Exception ex)
                {
                    return Response.AsJsonException(ex);
                }
            };            

            Get["/PararDatafonoAsincrono"] = _ =>
            {
                try
                {
                    TPVPCLatente.Resultado rs = TpvPcLatente.PararDatafonoAsincrono();
                    return Response.AsJson<TPVPCLatente.Resultado>(rs);
                }
                catch (Exception ex)
                {
                    return Response.AsJsonException(ex);
                }
            };

            Get["/iniciacobroAsync"] = _ =>
            {
                try
                {
                    // A charge is started only when the shared instance reports the terminal as
                    // free; otherwise the route answers ok=false with "Datáfono en uso".
                    if (!TpvPcLatente.Ocupado)
                    {
                        // The charge runs off the request thread, so the client gets "Operación
                        // iniciada" at once. The outcome, or the exception message and stack
                        // trace, arrives later through ResultadoDatafonoAsincrono.
                        System.Threading.Tasks.Task t = new System.Threading.Tasks.Task(() =>
                        {
                            try
                            {
                                TPVPCLatente.Resultado resultadoDatafono = TpvPcLatente.IniciaCobro(_request);
                                
                                ResultadoDatafonoAsincrono(resultadoDatafono);
                            }
                            catch (Exception ex)
                            {
                                // Clearing Ocupado after an exception stops later requests from
                                // being refused as "in use".
                                TpvPcLatente.Ocupado = false;
                                ResultadoDatafonoAsincrono(new TPVPCLatente.Resultado() { mensajeError = ex.Message, RespuestaXML = ex.StackTrace});
                            }
                        }
                        );
                        t.Start();
                        return Response.AsJson<object>(new { ok = true, mensaje = "Operación iniciada" }, HttpStatusCode.OK);
                    }

                    return Response.AsJson<object>(new { ok = false, mensaje = "Datáfono en uso" });
                }
                catch (Exception ex)
                {
                    TpvPcLatente.Ocupado = false;
                    return Response.AsJsonException(ex);
                }
            };
        }
        /// <summary>
        /// Sends the result to the VB6 side with the "ResultadoDatafonoAsincrono" instruction.
        /// Returns that side's "ok" entry as a boolean, or false when no dictionary comes back.
        /// </summary>
        public bool ResultadoDatafonoAsincrono(TPVPCLatente.Resultado resultadoDatafono)
        {
            System.Collections.IDictionary dic = Lantavia.fo.LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(resultadoDatafono, "ResultadoDatafonoAsincrono");
            if (dic == null) return false;
            else return AccesoDatos.ToBoolean(dic["ok"], false);
        }
    }
}
