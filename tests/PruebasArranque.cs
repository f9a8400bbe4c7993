/*
 * Hosts the service's Nancy modules with NancyHost on a free localhost port and checks them over
 * real HTTP. Servir finds the port, starts, stops and restarts the host, hands an HttpClient and
 * the base URL to each test's requests, and stops the host in a finally. The tests cover a plain
 * page, a form post, a missing route and how route captures and query values are converted.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using Lantavia.fo;
using Nancy.Hosting.Self;
using Xunit;

namespace Tests
{
    public class PruebasArranque
    {
        // Los módulos del servicio servidos por NancyHost en un puerto libre de localhost.
        static void Servir(Action<HttpClient, string> peticiones)
        {
            // Binding to port 0 lets the system pick an unused port; the listener is stopped at
            // once so NancyHost can bind that same port.
            var libre = new TcpListener(IPAddress.Loopback, 0);
            libre.Start();
            string url = "http://localhost:" + ((IPEndPoint)libre.LocalEndpoint).Port;
            libre.Stop();
            Assert.NotNull(typeof(FrontOfficeService.ModuloNancy));   // ensamblado cargado: sus módulos se encuentran
            var host = new NancyHost(new Uri(url));
            host.Start();
            host.Stop();   // como /ReiniciarServicios: el mismo host se para y vuelve a arrancar
            host.Start();
            try
            {
                // A 10-second timeout makes a hung request fail the test instead of blocking it.
                using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                    peticiones(http, url);
            }
            finally { host.Stop(); }
        }

        [Fact]
        public void ModuloNancy_responde_test_prueba_post_y_404_tras_reiniciar()
        {
            Servir((http, url) =>
            {
                string html = http.GetStringAsync(url + "/test").Result;
                Assert.Contains("FrontOffice iniciando: " + LANTAVIASingleton.Instance.FrontOfficeIniciando(), html);

                var formulario = new FormUrlEncodedContent(new Dictionary<string, string> { { "CodBarras", "8412345678905" } });
                var post = http.PostAsync(url + "/prueba_post", formulario).Result;
                Assert.Equal("{\"ok\":true,\"data\":\"8412345678905\"}", post.Content.ReadAsStringAsync().Result);
                Assert.Equal(HttpStatusCode.NotFound, http.GetAsync(url + "/noexiste").Result.StatusCode);
            });
        }

        [Fact]
        public void Capturas_y_query_se_convierten_al_tipo_leido()
        {
            Servir((http, url) =>
            {
                // (int)parameters.idTPV tiene que fallar con texto: la ruta responde su error JSON.
                var ticket = http.GetAsync(url + "/Mobile/Ticket/x/1").Result;
                Assert.Equal(HttpStatusCode.InternalServerError, ticket.StatusCode);
                Assert.Contains("Los parámetros idTPV e idTicket tienen que ser numéricos", ticket.Content.ReadAsStringAsync().Result);

                // GetValue<int> y GetValue<string> sobre Request.Query.
                string json = http.GetStringAsync(url + "/Cashguard/?idTPV=7&nombreTPV=Barra").Result;
                // The comma right after 7 shows idTPV came out as a JSON number, not a quoted
                // string.
                Assert.Contains("\"idTPV\":7,", json);
                Assert.Contains("\"nombreTPV\":\"Barra\"", json);
            });
        }
    }
}
