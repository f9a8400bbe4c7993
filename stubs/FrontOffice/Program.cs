// Stand-in for the FrontOffice till program (a VB6 host): listens where FrontOfficeService
// connects and answers the instructions it is sent.
// Usage: mono FrontOfficeStandIn.exe 8089 9089 ... (one instance per port, on 127.0.0.1).
// Wire format (Lantavia.fo.SocketsVB6): one JSON object per line each way; the request is
// {"accion":"Ping","param":{...}}, the reply an object with the keys the caller reads.
// Each instruction it gets is printed as "[port] action(key:value, ...)".
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FrontOfficeStandIn
{
    static class Program
    {
        static readonly JsonSerializerSettings formato = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal };

        static void Main(string[] args)
        {
            if (args.Length == 0) Console.WriteLine("Usage: FrontOfficeStandIn.exe port [port ...]");
            foreach (string a in args)
            {
                int puerto = int.Parse(a);
                var escucha = new TcpListener(IPAddress.Loopback, puerto);
                escucha.Start();
                Console.WriteLine("[" + puerto + "] FrontOffice listening on 127.0.0.1:" + puerto);
                new Thread(() =>
                {
                    while (true)
                    {
                        TcpClient cliente = escucha.AcceptTcpClient();
                        new Thread(() => Atender(puerto, cliente)) { IsBackground = true }.Start();
                    }
                }).Start();
            }
        }

        // One connection: read a request line, print it, write the reply line, until the peer closes.
        static void Atender(int puerto, TcpClient cliente)
        {
            using (cliente)
            {
                var lector = new StreamReader(cliente.GetStream(), new UTF8Encoding(false));
                var escritor = new StreamWriter(cliente.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                try
                {
                    string linea;
                    while ((linea = lector.ReadLine()) != null)
                    {
                        JObject peticion = JsonConvert.DeserializeObject<JObject>(linea, formato);
                        string accion = (string)peticion["accion"];
                        JObject p = peticion["param"] as JObject ?? new JObject();
                        p.Remove("accion");
                        Console.WriteLine("[" + puerto + "] " + accion + "(" + string.Join(", ", p.Properties().Select(c => c.Name + ":" + Texto(c.Value))) + ")");
                        JObject respuesta;
                        try { respuesta = Responder(accion, p); }
                        catch (Exception e) { respuesta = new JObject { ["ok"] = false, ["mensajeError"] = e.Message }; }
                        escritor.WriteLine(respuesta.ToString(Formatting.None));
                    }
                }
                catch (IOException) { }
            }
            Console.WriteLine("[" + puerto + "] connection closed");
        }

        // The reply keys each caller reads, computed from the request.
        static JObject Responder(string accion, JObject p)
        {
            var r = new JObject();
            switch (accion)
            {
                case "RenumeraTicketFiscal":
                    {
                        // A ticket without a fiscal number takes its own number in the series of its document type.
                        int num = (int)p["numTicketFiscal"];
                        if (num == 0) num = (int)p["idTicket"];
                        string tipo = (string)p["tipoDocumento"];
                        r["numTicketFiscal"] = num;
                        r["strNumTicketFiscal"] = (tipo == "" ? "T" : tipo) + ((int)p["idTPV"]).ToString("000") + "-" + num.ToString("00000000");
                        break;
                    }
                case "EstablecerTipoDocumento":
                    r["TipoDocumento"] = "T";
                    break;
                case "BuscaTicketServer":
                    r["idTicket"] = p["idTicket"];
                    break;
                case "VerifTicketLock":
                    r["mensaje"] = "";
                    break;
                case "ImprimirTicketCobro":
                case "ImprimirTicketTotal":
                    if ((bool?)p["DevolverTextoEnLugarImprimir"] == true) r["Texto"] = TextoTicket(accion, p);
                    break;
                case "ProcesaRespuestaPagoDatafono":
                    {
                        // The request comes back with ok set from the card terminal's <resultado>;
                        // as from VB6, a string is never null: an empty one is "".
                        r = (JObject)p.DeepClone();
                        foreach (var c in r.Properties().Where(c => c.Value.Type == JTokenType.Null)) c.Value = "";
                        Match m = Regex.Match((string)p["RespuestaXML"] ?? "", "<resultado>(.*?)</resultado>");
                        bool autorizada = m.Groups[1].Value == "Autorizada";
                        if (!autorizada) r["mensajeError"] = "Operación no autorizada" + (m.Success ? ": " + m.Groups[1].Value : "");
                        r["ok"] = autorizada;
                        return r;
                    }
            }
            r["ok"] = true;
            return r;
        }

        // The ticket as plain text, as the till would send it to a Bluetooth printer.
        static string TextoTicket(string accion, JObject p)
        {
            var t = new StringBuilder();
            t.AppendLine(accion == "ImprimirTicketCobro" ? "TICKET DE COBRO" : "TICKET");
            t.AppendLine("Ticket " + ((int)p["idTPV"]).ToString("000") + "-" + ((int)p["idTicket"]).ToString("00000000"));
            foreach (var c in p.Properties().Where(c => c.Name != "idTPV" && c.Name != "idTicket" && c.Name != "DevolverTextoEnLugarImprimir"))
                t.AppendLine(c.Name + ": " + Texto(c.Value));
            return t.ToString();
        }

        static string Texto(JToken v) { return v is JValue ? Convert.ToString(((JValue)v).Value) : v.ToString(Formatting.None); }
    }
}
