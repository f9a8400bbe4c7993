/*
 * Holds helpers for the Nancy routes: running an action with a time limit, wrapping text as an
 * HTML response or an exception as error JSON, and reading typed query-string values.
 */
using System;
using Nancy;
using System.Text;
using System.Linq;
using System.Threading;


namespace FrontOfficeService
{
	public static class NancyExtensionMethods
	{
		public static void CallWithTimeout(this Action action, int timeoutMilliseconds)
		{
			Thread threadToKill = null;
			bool agotado = false;
			object bloqueo = new object();
			var wrappedAction = new Action(() =>
				{
					// Si el tiempo se agotó antes de empezar, la acción ya no se ejecuta
					lock (bloqueo)
					{
						if (agotado) return;
						// The thread is recorded under the same lock the timeout branch takes, so
						// it is aborted only once the action has really started.
						threadToKill = Thread.CurrentThread;
					}
					action();
				});

			IAsyncResult result = wrappedAction.BeginInvoke(null, null);
			if (result.AsyncWaitHandle.WaitOne(timeoutMilliseconds))
			{
				// EndInvoke rethrows any exception the action raised within the time limit.
				wrappedAction.EndInvoke(result);
			}
			else
			{
				lock (bloqueo)
				{
					agotado = true;
					if (threadToKill != null) threadToKill.Abort();
				}
				throw new TimeoutException();
			}
		}

		public static String ToUtf8(this string unicodeString)
		{
			UTF8Encoding utf8 = new UTF8Encoding();
			Byte[] encodedBytes = utf8.GetBytes(unicodeString);
			// The string goes through UTF-8 bytes and back, so unpaired surrogates come back as
			// U+FFFD.
			return utf8.GetString(encodedBytes);
		}

		public static Response ToHtml(this string texto)
		{
			// The text is HTML-encoded, and the resulting string converts implicitly to a Nancy
			// Response.
			return "<html><head><meta charset=\"utf-8\"></head><body>" + System.Net.WebUtility.HtmlEncode(texto) + "</body></html>";
		}

		public static Response AsJsonException(this Nancy.IResponseFormatter response, Exception ex)
		{
			return response.AsJson(new { ok = false, mensaje = ex.Message, stack = ex.StackTrace }, HttpStatusCode.InternalServerError);
		}


		public static T GetValue<T>(this Request request, string clave, T valorDefecto = default(T))
		{
			Nancy.DynamicDictionary query = request.Query as Nancy.DynamicDictionary;
			T valor = valorDefecto;
			if (query.Contains(clave))
			{
				
				// decimal, float and double values are parsed by AccesoDatos.ToNumber, and other
				// types come from the dynamic query value. A missing key returns valorDefecto, so
				// GetValue<int>("n", 5) without ?n gives 5.
				if (typeof(T) == typeof(decimal) || typeof(T) == typeof(float) || typeof(T) == typeof(double))
					valor = stringToNumber<T>(query[clave]);
				else
					valor = query[clave];
			}
			return valor;
		}

		static T stringToNumber<T>(string str)
		{
			return (T)Lantavia.fo.AccesoDatos.ToNumber(str, false);

		}
	}
}
