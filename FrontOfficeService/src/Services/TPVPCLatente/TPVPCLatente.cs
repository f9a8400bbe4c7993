/*
 * Runs one card payment through the terminal library (ClsTpvpcLatente) and records it. IniciaCobro
 * locks the ticket, initialises the terminal and numbers a new row in transacciones_tpv_pc. It
 * then exports the ticket and runs the PAGO operation, and the reply XML goes to the VB6 side for
 * processing. On success it collects the ticket with the requested payment method and waiter, and
 * finally unlocks the ticket. The request values live in _parametros and the last VB6 reply in
 * _ultimaRespuestaVB6, so one instance handles one charge at a time; Ocupado marks the terminal as
 * in use from initialisation to stop. Configuration is read lazily from server parameters and from
 * Parametros.GetValor under the FrontOffice key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Lantavia.fo;
using Lantavia.fo.Tablas;
using Tablas = Lantavia.fo.Tablas;

using System.Threading;

namespace FrontOfficeService.Services.TPVPCLatente
{
    public class TPVPCLatente
    {
        /// <summary>
        /// Last VB6 reply converted to a Resultado; set by procesaRespuestaPagoXML and again at the
        /// end of iniciaCobro.
        /// </summary>
        private Resultado _ultimaRespuestaVB6;

        /// <summary>
        /// Instance used only to set Modo; every library call in this class goes through static
        /// methods.
        /// </summary>
        private ClienteTpvpcLatente.ClsTpvpcLatente _tpvPC = new ClienteTpvpcLatente.ClsTpvpcLatente();

        /// <summary>
        /// Each Lazy reads its parameter at first use and keeps it for the life of the instance.
        /// Because the API holds one instance per process, a changed setting is only picked up by a
        /// new instance.
        /// </summary>
        public Lazy<string> Comercio = new Lazy<string>(() => LANTAVIASingleton.Instance.GetParametroServidor("tpv_pc_comercio", ""));
        public Lazy<string> ClaveFirma = new Lazy<string>(() => LANTAVIASingleton.Instance.GetParametroServidor("tpv_pc_clave_comercio", ""));

        public Lazy<string> Terminal = new Lazy<string>(() => LANTAVIASingleton.Instance.Parametros.GetValor("NumTerminalDatafono", "SOFTWARE\\LANTAVIA\\FrontOffice"));
        public Lazy<string> Version = new Lazy<string>(() => LANTAVIASingleton.Instance.Parametros.GetValor("VesionTpvpcLatente", "SOFTWARE\\LANTAVIA\\FrontOffice"));

        /// <summary>
        /// Builds the port setting for fnDllIniTpvpcLatente. An empty ConfPuertoPinPad gives "COM"
        /// + PuertoPinPad + ":,19200,N,8,1", e.g. port "3" gives "COM3:,19200,N,8,1". A value
        /// starting with COM keeps its second colon-separated part but takes the port number from
        /// PuertoPinPad, e.g. "COM1:,9600,N,8,1" with port 3 gives "COM3:,9600,N,8,1". Any other
        /// value is used as it is.
        /// </summary>
        public Lazy<string> ConfPuerto = new Lazy<string>(() =>
        {
            string valor = LANTAVIASingleton.Instance.Parametros.GetValor("ConfPuertoPinPad", "SOFTWARE\\LANTAVIA\\FrontOffice");
            string puerto = LANTAVIASingleton.Instance.Parametros.GetValor("PuertoPinPad", "SOFTWARE\\LANTAVIA\\FrontOffice");

            if (valor == "")
            {
                valor = "COM" + puerto + ":,19200,N,8,1";
            }
            else
            {
                if (valor.Substring(0, 3) == "COM")
                {
                    List<string> split = valor.Split(':').ToList();
                    if (split.Count >= 2)
                        valor = "COM" + puerto + ":" + split[1];
                    else
                        valor = "COM" + puerto + ":,19200,N,8,1";
                }
            }
            return valor;
        });

        /// <summary>
        /// True from a successful initialisation until pararTPVPC runs; while it is set the API
        /// refuses asynchronous charges.
        /// </summary>
        public bool Ocupado { get; set; }
        /// <summary>
        /// Set only while PararDatafonoAsincrono runs, so that pararTPVPC calls the library stop
        /// even when no charge is marked busy.
        /// </summary>
        private bool _pararInclusoNoOcupado = false;
        /// <summary>
        /// Cleared at the start of IniciaCobro and set just before the PAGO call, so VB6 can tell a
        /// failure before the terminal was used from one after it.
        /// </summary>
        private bool _transaccionIniciada = false;

        /// <summary>
        /// Message texts keyed by the negative return codes of the refund operation.
        /// </summary>
        private Lazy<Dictionary<int, string>> erroresfnDllOperDevolucion = new Lazy<Dictionary<int, string>>(() =>
        {
            Dictionary<int, string> _errores = new Dictionary<int, string>();
            _errores.Add(-1, "No se han establecido correctamente los datos de configuración. Es necesario volver a llamar a la función fnDllIniTpvpcLatente. Si el problema persiste contactar con la entidad.");
            _errores.Add(-2, "Se produjo un error interno del sistema al realizar la operación. Si el problema persiste contacte con su entidad.");
            _errores.Add(-3, "Error en los parámetros de entrada. Si el problema persiste contactar con la entidad.");
            return _errores;
        });

        /// <summary>
        /// Message texts keyed by the negative return codes of fnDllOperPinPad.
        /// </summary>
        private Lazy<Dictionary<int, string>> erroresfnDllOperPinPad = new Lazy<Dictionary<int, string>>(() =>
        {
            Dictionary<int, string> _errores = new Dictionary<int, string>();
            _errores.Add(-1, "No se han establecido correctamente los datos de configuración. Es necesario volver a llamar a la función fnDllIniTpvpcLatente. Si el problema persiste contactar con la entidad.");
            _errores.Add(-2, "Se ha sobrepasado el TimeOut especificado por la aplicación.");
            _errores.Add(-3, "Error del Sistema. Es necesario reiniciar aplicación.");
            _errores.Add(-4, "Los datos de entrada no tienen un formato correcto. Revisar lista de parámetros.");
            return _errores;
        });

        /// <summary>
        /// Message texts for the negative return codes of fnDllIniTpvpcLatente, looked up in
        /// inicializaTPVPC.
        /// </summary>
        private Lazy<Dictionary<int, string>> erroresfnDllIniTpvpcLatente = new Lazy<Dictionary<int, string>>(() =>
        {
            Dictionary<int, string> _errores = new Dictionary<int, string>();
            _errores.Add(-1, "Error Interno del Sistema. Será necesario reiniciar la carga de la librería dinámica. Si el problema persiste, notificar problema a entidad.");
            _errores.Add(-2, "Ha habido un error de comunicación con el datáfono. Es necesario comprobar si se ha realizado la transacción");
            _errores.Add(-3, "No se ha especificado ningún valor en el elemento datosConf/datosComercio/comercio");
            _errores.Add(-4, "No se ha especificado ningún valor en el elemento datosConf/datosComercio/terminal");
            _errores.Add(-5, "No se ha especificado ningún valor en el elemento datosConf/datosComercio/clave");
            _errores.Add(-6, "No se ha especificado ningún valor en el elemento datosConf/accesoUsuario/usuario");
            _errores.Add(-7, "No se ha especificado ningún valor en el elemento datosConf/accesoUsuario/clave");
            _errores.Add(-8, "No se ha especificado ningún valor en el elemento datosConf/modo");
            _errores.Add(-9, "No se ha especificado ni acceso con datos de comercio ni usuario. Es obligatorio especificar uno de los dos accesos.");
            _errores.Add(-10, "No se ha especificado ningún valor en el elemento datosConf/confDispositivo/puerto. Si no se quiere usar un pinpad, no es necesario incluir el elemento confDispositivo. Si se incluye se deben configurar todos los elementos.");
            _errores.Add(-11, "No se ha especificado ningún valor en el elemento datosConf/confDispositivo/version.");
            _errores.Add(-12, "Error Interno del sistema.");
            _errores.Add(-13, "Error al realizar el descubrimiento del PinPad. Se supero el TimeOut máximo de espera.");
            _errores.Add(-14, "No se pudo iniciar la interfaz grafica del TPV-PC Latente.");
            _errores.Add(-16, "Problema en la comunicación con el Servicio Web del TPV-PC. Revisar conexión a Internet, e intentar una nueva inicialización cuando el servicio este reestablecido.");
            _errores.Add(-18, "Se envía correctamente la petición al TPV-PC, pero alguno de los datos establecidos no es correcto. Revise código de comercio, terminal y la clave de firma.");
            _errores.Add(-19, "El Pinpad no está configurado correctamente, es necesario contactar con la entidad.");
            _errores.Add(-20, "Puerto incorrecto o datafono no conectado.");
            _errores.Add(-21, "El PinPad instalado no corresponde con la configuración especificada. Comprobar que los códigos de comercio y terminal son correctos.");
            return _errores;
        });
        /// <summary>
        /// Request values for one charge. factura derives the reference that is sent to the
        /// terminal and stored with the result.
        /// </summary>
        public class Parametros
        {
            public int idTPV { get; set; }
            public int idTicket { get; set; }
            public int idSubticket { get; set; }
            public decimal importe { get; set; }
            public string factura { 
                get {
                    // e.g. idTPV 2, idTicket 4512 and idTransaccion 2 give "002-00004512-2"; with
                    // idTransaccion 1 or 0 there is no suffix, "002-00004512". Numbers wider than
                    // the format keep all their digits.
                    string factura = idTPV.ToString("000") + "-" + idTicket.ToString("00000000");
                    if (idTransaccion > 1) factura = factura + "-" + idTransaccion.ToString();
                    return factura;
                } 
            }
            public int idTransaccion { get; set; }
            public int idCamarero { get; set; }
            public int idFormaCobro { get; set; }
        }

        private Parametros _parametros = null;

        /// <summary>
        /// Outcome passed between this class, VB6 and the HTTP client. prepararParametrosEnviarVB6
        /// fills the charge identity from _parametros, and dictionayToResultado fills the rest from
        /// VB6's dictionary.
        /// </summary>
        public class Resultado
        {
            public bool ok { get; set; }
            public string mensajeError { get; set; }
            public bool datafonoDesconectado { get; set; }
            public string RespuestaXML { get; set; }

            public decimal importe { get; set; }
            public string factura { get; set; }
            public int idTPV { get; set; }
            public int idTicket { get; set; }
            public int idSubticket { get; set; }
            public int idTransaccion { get; set; }
            public bool esPeticionComisionDivisa { get; set; }

            public int intError { get; set; }
            public string codigoError { get; set; }

            public bool comprobarTransaccion { get; set; }

            public bool transaccionIniciada { get; set; }

            public bool blnReintentarComprobacionBanco { get; set; }
        }

        /// <summary>
        /// Una vez terminado el procesamiento de la respuesta nos devuelve el valor para llamar a la instrucción ResultadoDatafonoAsincrono
        /// </summary>
        private Resultado procesaRespuestaPagoXML(Resultado res)
        {
            // Needs _parametros to be set, which IniciaCobro does before anything reaches here.
            Log("procesaRespuestaPagoXML " + _parametros.factura + ", idTransaccion:" + _parametros.idTransaccion.ToString() + ", XML: " + res.RespuestaXML);

            // Puts a line break between adjacent tags so the reply is stored one element per line.
            // This same text also replaces whatever RespuestaXML VB6 returns.
            String XML = res.RespuestaXML.Replace("><", ">\r\n<");
            res.RespuestaXML = XML;

            prepararParametrosEnviarVB6(ref res);

            // The VB6 instruction "ProcesaRespuestaPagoDatafono" interprets the terminal reply,
            // and the dictionary it returns decides ok and the error fields of the result.
            System.Collections.IDictionary dic = LANTAVIASingleton.Instance.VB6.EjecutaInstruccionVB6(res, "ProcesaRespuestaPagoDatafono");

            _ultimaRespuestaVB6 = dictionayToResultado(dic);
            _ultimaRespuestaVB6.RespuestaXML = XML;
            return _ultimaRespuestaVB6;
        }

        /// <summary>
        /// Stamps the identity of the current charge onto the result, overwriting any values VB6
        /// returned for those fields.
        /// </summary>
        private void prepararParametrosEnviarVB6(ref Resultado res)
        {
            res.factura = _parametros.factura;
            res.idTPV = _parametros.idTPV;
            res.idTicket = _parametros.idTicket;
            res.idSubticket = _parametros.idSubticket;
            res.idTransaccion = _parametros.idTransaccion;
            res.importe = _parametros.importe;

            res.transaccionIniciada = _transaccionIniciada;
        }

        /// <summary>
        /// Copies only the keys that are present; a missing key leaves the Resultado default
        /// (false, 0 or null).
        /// </summary>
        private Resultado dictionayToResultado(System.Collections.IDictionary dic)
        {
            Resultado rs = new Resultado();

            if (dic.Contains("ok")) rs.ok = AccesoDatos.ToBoolean(dic["ok"], false);
            if (dic.Contains("mensajeError")) rs.mensajeError = dic["mensajeError"].ToString();
            if (dic.Contains("datafonoDesconectado")) rs.datafonoDesconectado = AccesoDatos.ToBoolean(dic["datafonoDesconectado"], false);
            if (dic.Contains("RespuestaXML")) rs.RespuestaXML = dic["RespuestaXML"].ToString();
            if (dic.Contains("importe")) rs.importe = AccesoDatos.ToDecimal(dic["importe"], 0);
            if (dic.Contains("factura")) rs.factura = dic["factura"].ToString();
            if (dic.Contains("idTPV")) rs.idTPV = AccesoDatos.ToInt(dic["idTPV"], 0);
            if (dic.Contains("idTicket")) rs.idTicket = AccesoDatos.ToInt(dic["idTicket"], 0);
            if (dic.Contains("idSubticket")) rs.idSubticket = AccesoDatos.ToInt(dic["idSubticket"], 0);
            if (dic.Contains("idTransaccion")) rs.idTransaccion = AccesoDatos.ToInt(dic["idTransaccion"], 0);
            if (dic.Contains("esPeticionComisionDivisa")) rs.esPeticionComisionDivisa = AccesoDatos.ToBoolean(dic["esPeticionComisionDivisa"], false);
            if (dic.Contains("intError")) rs.intError = AccesoDatos.ToInt(dic["intError"], 0);
            if (dic.Contains("codigoError")) rs.codigoError = dic["codigoError"].ToString();
            
            if (dic.Contains("comprobarTransaccion")) rs.comprobarTransaccion = AccesoDatos.ToBoolean(dic["comprobarTransaccion"], false);

            if (dic.Contains("transaccionIniciada")) rs.transaccionIniciada = AccesoDatos.ToBoolean(dic["transaccionIniciada"], false);

            if (dic.Contains("blnReintentarComprobacionBanco")) rs.blnReintentarComprobacionBanco = AccesoDatos.ToBoolean(dic["blnReintentarComprobacionBanco"], false);
            return rs;
        }

        private Resultado inicializaTPVPC()
        {
            LANTAVIASingleton.Instance.Log("Entra inicializaTPVPC");
            
            string strError = "";
            
            // Ocupado is set before the library call and then recomputed from its return code, so
            // a failed initialisation leaves it false.
            Ocupado = true;

            _tpvPC.Modo = "0";
            // With Program.Fake set, no library call is made and the result is ok with the
            // terminal marked busy.
            if (Program.Fake)
            {
                LANTAVIASingleton.Instance.Log("Sale de inicializaTPVPC Fake");
                return new Resultado() { mensajeError = strError, ok = Ocupado, datafonoDesconectado = false };
            }
            else 
            {
                // Stops the library, then initialises it with commerce, terminal, signing key,
                // port setting and version; a return of 0 means success.
                ClienteTpvpcLatente.ClsTpvpcLatente.fnDllParaTpvpcLatente();
                

                int intError = ClienteTpvpcLatente.ClsTpvpcLatente.fnDllIniTpvpcLatente(Comercio.Value, Terminal.Value, ClaveFirma.Value, ConfPuerto.Value, Version.Value);
                Ocupado = intError == 0;
                if (!Ocupado) // Error
                {
                    // Known codes map to the table text and others to a generic message, e.g. -15,
                    // which is not in the table, gives "Error desconocido en FnDllIniTpvpcLatente.
                    // Error: -15".
                    if (erroresfnDllIniTpvpcLatente.Value.ContainsKey(intError))
                        strError = erroresfnDllIniTpvpcLatente.Value[intError];
                    else
                        strError = "Error desconocido en FnDllIniTpvpcLatente. Error: " + intError.ToString();
                }

                LANTAVIASingleton.Instance.Log("Sale de inicializaTPVPC");
                
                return new Resultado() { mensajeError = strError, ok = Ocupado, datafonoDesconectado = false, intError = intError };
            }
        }

        private void pararTPVPC()
        {
            if (Program.Fake)
            {
                LANTAVIASingleton.Instance.Log("pararTPVPC Fake");
                Ocupado = false;
                return;
            }
            
            
            LANTAVIASingleton.Instance.Log("Inicia fnDllParaTpvpcLatente. pararTPVPC");
            try
            {
                // The library stop is called only when a charge is marked busy or
                // PararDatafonoAsincrono forces it. Exceptions from it are ignored, and Ocupado is
                // cleared in every case.
                if (Ocupado || _pararInclusoNoOcupado)
                    ClienteTpvpcLatente.ClsTpvpcLatente.fnDllParaTpvpcLatente();
            }
            catch (Exception)
            {
            }

            Ocupado = false;
            
            LANTAVIASingleton.Instance.Log("Sale de fnDllParaTpvpcLatente. pararTPVPC");
        }

        /// <summary>
        /// Writes the text to the singleton log and, with a "( TPVPC FrontOfficeService )" prefix,
        /// through AnadirLog.
        /// </summary>
        private void Log(string texto)
        {
            LANTAVIASingleton.Instance.Log(texto);
            LANTAVIASingleton.Instance.AnadirLog("( TPVPC FrontOfficeService ) " + texto, -1);
        }

        /// <summary>
        /// Crea al nueva transacción sobre la que escribiremos la operación de la petición de cobro
        /// </summary>
        private int generaNuevaTransaccion()
        {
            // The new transaction number is one more than the highest stored for this TPV and
            // ticket, e.g. after transactions 1 and 2 the new one is 3.
            string sql = "select max(idTransaccion) from transacciones_tpv_pc where idTPV="
                + _parametros.idTPV.ToString()
                + " and idTicket=" + _parametros.idTicket.ToString();

            int idTransaccion = AccesoDatos.QueryScalar<int>(sql, 0);
            idTransaccion++;

            // The new row starts with finalizado 'N' and veces_comprobado_banco 0, today's date
            // and the current timestamp. The terminal is Terminal converted to an int (0 when it
            // is not numeric), and the amount is formatted by SqlHelper with "NULL" as the
            // fallback.
            sql = "insert into transacciones_tpv_pc ( idTPV, idTicket, idTransaccion, terminal, fechaTransaccion, horaTransaccion "
                + " , finalizado, veces_comprobado_banco, importe ) values("
                + _parametros.idTPV.ToString() + ", "
                + _parametros.idTicket.ToString() + ", "
                + idTransaccion.ToString() + ", "
                + AccesoDatos.ToInt(Terminal.Value, 0).ToString() + ", '"
                + DateTime.Now.ToString("yyyy-MM-dd") + "', '"
                + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "', 'N', 0, "
                + SqlHelper.GetSqlValorFormateado(_parametros.importe, "NULL", false) + ")";
            AccesoDatos.ExecuteNonQuery(sql);

            return idTransaccion;
        }

        /// <summary>
        /// Estado becomes 4 while a charge runs and 0 when it is released. When
        /// ComCentral(insertar) holds, the central fo_cabticket row for this company and restaurant
        /// is updated first, and a failure there is only logged. A failure of the local cabticket
        /// update propagates to the caller.
        /// </summary>
        private void bloquearTicket(int idTPV, int idTicket, bool bloquear)
        {
            int estado = 0;
            if (bloquear) estado = 4;

            string sql = "";
            if (LANTAVIASingleton.Instance.ComCentral(Comunicaciones.insertar))
            {
                sql = string.Format(@"update fo_cabticket set Estado={0} 
					where idEmpresa={1} and idRestaurante={2} and idTPV={3} and idTicket={4}", estado,
                    LANTAVIASingleton.Instance.Empresa, LANTAVIASingleton.Instance.Restaurante, idTPV, idTicket);
                try
                {
                    AccesoDatos.ExecuteNonQuery(sql, AccesoDatos.ConnectionStringBackOffice);
                }
                catch (Exception ex)
                {
                    Log(sql + " \n " + ex.Message);
                }
            }

            sql = String.Format("update cabticket set Estado={0} where idTPV={1}  and idTicket={2}", estado, idTPV, idTicket);
            AccesoDatos.ExecuteNonQuery(sql);
        }

        /// <summary>
        /// Returns a fixed reply XML with the amount placed at {0} inside the importe element.
        /// </summary>
        string getXMLRespuestaFake(string importe)
        {
            string xml = ""; 
            xml = "<Operaciones version=\"6.0\">\r\n\t\t\t\t" +
				"<resultadoOperacion>\r\n\t\t\t\t" +
				"<tipoPago>PAGO</tipoPago>\r\n\t\t\t\t" +
				"<importe>{0}</importe>\r\n\t\t\t\t" +
				"<moneda>978</moneda>\r\n\t\t\t\t" +
				"<tarjetaClienteRecibo>************5464</tarjetaClienteRecibo>\r\n\t\t\t\t" +
				"<tarjetaComercioRecibo>************5464</tarjetaComercioRecibo>\r\n\t\t\t\t" +
				"<marcaTarjeta>2</marcaTarjeta>\r\n\t\t\t\t" +
				"<paisTarjeta>380</paisTarjeta>\r\n\t\t\t\t" +
				"<caducidad>0000</caducidad>\r\n\t\t\t\t" +
				"<comercio>323747584</comercio>\r\n\t\t\t\t" +
				"<terminal>2</terminal>\r\n\t\t\t\t" +
				"<pedido>1119</pedido>\r\n\t\t\t\t" +
				"<identificadorRTS>070003130313142526134655</identificadorRTS>\r\n\t\t\t\t" +
				"<factura>001-00109084-3</factura>\r\n\t\t\t\t" +
				"<fechaOperacion>2013-03-13 14:25:18.0</fechaOperacion>\r\n\t\t\t\t" +
				"<estado>F</estado>\r\n\t\t\t\t" +
				"<resultado>Autorizada</resultado>\r\n\t\t\t\t" +
				"<codigoRespuesta>560274</codigoRespuesta>\r\n\t\t\t\t" +
				"<firma>B15670C119F05232373E058C2E2A32B89B5117B8</firma>\r\n\t\t\t\t" +
				"<operacionemv>true</operacionemv>\r\n\t\t\t\t" +
				"<resverificacion>8000008000</resverificacion>\r\n\t\t\t\t" +
				"<conttrans>000008</conttrans>\r\n\t\t\t\t" +
				"<sectarjeta>01</sectarjeta>\r\n\t\t\t\t" +
				"<idapp>A0000000041010</idapp>\r\n\t\t\t\t" +
				"<etiquetaApp>MASTERCARD</etiquetaApp>\r\n\t\t\t\t" +
				"<codrespauto>00</codrespauto>\r\n\t\t\t" +
			"</resultadoOperacion>\r\n\t\t\t" +
			"</Operaciones>\r\n\t\t\t" +
			"";
            return String.Format(xml, importe);
        }


        private Resultado iniciaCobro()
        {
            Log("Entra en iniciaCobro. " + _parametros.factura + ", idTransaccion:" + _parametros.idTransaccion.ToString());
            
            Resultado rs = new Resultado();
            System.Text.StringBuilder respuestaXml = new System.Text.StringBuilder(4096);

            // The amount is passed to the library as text with the "N2" number format.
            string importe = Lantavia.fo.AccesoDatos.ToStringNumber(_parametros.importe, "N2");
            
            rs.RespuestaXML = "";

            // Set before the terminal call so VB6 sees that the terminal was used, even if the
            // call throws.
            _transaccionIniciada = true;

            if (Program.Fake)
            {				
                rs.intError = 0;
				System.Threading.Thread.Sleep(2000); // Damos tiempo a que aparezca el diálogo del datafono.
				respuestaXml.Append(getXMLRespuestaFake(importe));				
            }
            else
            {
                try
                {
                    Lantavia.fo.LANTAVIASingleton.Instance.Log("Inicia ClsTpvpcLatente.fnDllOperPinPad");
                    // The library writes its reply into respuestaXml, whose capacity is given as
                    // 4096. An exception from the call is recorded with code -2 and its message.
                    rs.intError = ClienteTpvpcLatente.ClsTpvpcLatente.fnDllOperPinPad(importe, _parametros.factura, "PAGO", respuestaXml, 4096);
                }
                catch (Exception ex)
                {
                    Lantavia.fo.LANTAVIASingleton.Instance.Log(ex.Message);
                    rs.mensajeError = ex.Message;
                    rs.intError = -2;
                }
            }
            Lantavia.fo.LANTAVIASingleton.Instance.Log("Sale de ClsTpvpcLatente.fnDllOperPinPad");
            rs.RespuestaXML = respuestaXml.ToString();

            // The terminal is stopped before VB6 processes the reply, so Ocupado is already false
            // whatever the outcome.
            pararTPVPC();

            // From here on the result is the one VB6 returned; the library's intError survives
            // only if VB6 sends it back.
            rs = procesaRespuestaPagoXML(rs);
            Log( "Sale de iniciaCobro. " + _parametros.factura + ", idTransaccion:" + _parametros.idTransaccion.ToString());
            
            _ultimaRespuestaVB6 = rs;
            return rs;
        }
        
        

        public Resultado PararDatafonoAsincrono()
        {
            Resultado rs = new Resultado();
            // Forces pararTPVPC to call the library stop even when no charge is marked busy; the
            // flag is cleared again right after.
            _pararInclusoNoOcupado = true;
            try
            {
                rs.ok = true;
				// Stop is limited to 3000 ms and the cancel call below to 1000 ms. ok stays true
				// only if both return without an exception.
				NancyExtensionMethods.CallWithTimeout(()=>pararTPVPC(), 3000);
            }
            catch (Exception)
            {
                rs.ok = false;
            }
            _pararInclusoNoOcupado = false;

            try
            {
				NancyExtensionMethods.CallWithTimeout(()=>ClienteTpvpcLatente.ClsTpvpcLatente.fnDllCancelaOperPinPad(), 1000);
            }
            catch (Exception)
            {
                rs.ok = false;
            }

            return rs;
        }

        public Resultado IniciaCobro(Parametros parametros)
        {
            // Cleared so a failure before the PAGO call is reported to VB6 as not started.
            _transaccionIniciada = false;

            _parametros = parametros;
            Resultado rs = new Resultado();
            
            try
            {
                // The ticket is locked before any terminal work. Every exception below is caught,
                // so the unlock at the end of the method is still reached.
                bloquearTicket(_parametros.idTPV, _parametros.idTicket, true);
                rs = inicializaTPVPC();
                if (rs.ok)
                {
                    Tablas.cabticket ticket = Tablas.cabticket.Find(_parametros.idTPV, _parametros.idTicket);
                    if (ticket == null)
                    {
                        throw new Exception("Ticket no encontrado");
                    }

                    // An amount of 0 means charging whatever is still pending on the ticket.
                    if (_parametros.importe == 0) _parametros.importe = ticket.GetImportePendienteCobro();

                    // The new number also changes factura, which gets a suffix from the second
                    // transaction on.
                    _parametros.idTransaccion = generaNuevaTransaccion();

                    // The ticket is exported before the terminal is used.
                    ticket.ExportarTicket(ticket.ID.idTPV, ticket.ID.idTicket, 0, false, false, true);

                    rs = iniciaCobro();

                    if (rs.ok)
                    {
                        Tablas.camareros camarero = Tablas.camareros.GetCamarero(_parametros.idCamarero);
                        // When the requested waiter is not found, the first waiter returned is
                        // used.
                        if (camarero == null) camarero = Tablas.camareros.GetCamareros().FirstOrDefault();

                        Tablas.formaspago fpago = Tablas.formaspago.GetFormasPago(_parametros.idFormaCobro).FirstOrDefault();
                        // La tarjeta ya está cobrada: sin fila de esa forma de pago el cobro se anota igualmente con su código
                        if (fpago == null) fpago = new formaspago { idFormaPago = _parametros.idFormaCobro };

                        try
                        {
                            // Clears the lock state on the loaded ticket object before it is
                            // collected.
                            ticket.Estado = 0;

                            Log("Cobra ticket. " + _parametros.factura + ", idTransaccion: " + _parametros.idTransaccion.ToString());
                            
                            List<Tablas.formaspago> listaformaspago = new List<formaspago>();
                            fpago.importe = _parametros.importe;
                            listaformaspago.Add(fpago);


                            // Collects the ticket with the DATAFONO method and the transaction
                            // number just created. If collecting throws, the result becomes not ok
                            // even though VB6 had already accepted the terminal reply.
                            ticket = ticket.Cobrar(camarero, listaformaspago, 0, null,
                                        0, 0, Tablas.cabticket.enumMetodosPago.DATAFONO, _parametros.idTransaccion,
                                        true);
                        }
                        catch (Exception ex)
                        {
                            rs.ok = false;
                            rs.mensajeError = ex.Message;
                            rs.RespuestaXML = ex.StackTrace;
                            Log(ex.Message + "\n" + ex.StackTrace);
                        }
                    }
                }
            }
            catch (TimeoutException ex)
            {
                // On timeout the terminal is stopped and the result is flagged with code -2 and
                // comprobarTransaccion, so the caller checks whether the charge went through.
                pararTPVPC();
                rs.ok= false;
                rs.mensajeError = ex.Message;
                rs.intError = -2;
                rs.comprobarTransaccion = true;
            }
            catch (Exception ex)
            {
                pararTPVPC();
                rs.ok = false;
                rs.mensajeError = ex.Message;
                // A non-zero code already set, such as an initialisation error, is kept.
                if (rs.intError == 0) rs.intError = -2;
                rs.comprobarTransaccion = true;
            }

            // Re-stamps the charge identity on the result, whichever path produced it.
            prepararParametrosEnviarVB6(ref rs);

            // When VB6 asks to retry the bank check, the method waits
            // DatafonoTiempoEsperaComprobacionBanco seconds before returning, e.g. 5 waits 5000
            // ms. A missing value or one of 0 or less waits 10 seconds, and the ticket stays
            // locked meanwhile.
            if (!rs.ok && rs.blnReintentarComprobacionBanco)
            {
                rs.comprobarTransaccion = true;

                int esperaComprobacion = AccesoDatos.ToInt(LANTAVIASingleton.Instance.Parametros.GetValor("DatafonoTiempoEsperaComprobacionBanco", "SOFTWARE\\LANTAVIA\\FrontOffice"), 0);
                if (esperaComprobacion <= 0) esperaComprobacion = 10;
                Thread.Sleep(esperaComprobacion * 1000);
            }
            
            // Releases the ticket on every path, success or failure.
            bloquearTicket(_parametros.idTPV, _parametros.idTicket, false);//cambio el estado a abierto

            if (!string.IsNullOrEmpty(rs.mensajeError)) Log(rs.mensajeError);

            return rs;
        }

        /// <summary>
        /// Initialises and stops the terminal without charging. An empty error message reports
        /// "Resultado: ok", and an exception returns its message.
        /// </summary>
        public string TestTPVPCLatente()
        {
            try
            {
                Resultado rs = inicializaTPVPC();
                string resultado = rs.mensajeError;
                if (resultado == "") resultado = "ok";
                pararTPVPC();
                return "Resultado: " + resultado;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Caches the raw setting; an empty string means not read yet, so an empty stored value is
        /// read again on every access. The property is true only when the value converts to 1.
        /// </summary>
        private string mObligatorioImprimirTicketAntesDeCerrarCuenta = "";
        public bool ObligatorioImprimirTicketAntesDeCerrarCuenta { 
            get 
            {
                if (mObligatorioImprimirTicketAntesDeCerrarCuenta == "")
                {
                    mObligatorioImprimirTicketAntesDeCerrarCuenta = LANTAVIASingleton.Instance.Parametros.GetValor("ObligatorioImprimir", "SOFTWARE\\LANTAVIA\\FrontOffice");
                }
                return AccesoDatos.ToInt(mObligatorioImprimirTicketAntesDeCerrarCuenta, 0) == 1;
            }
        }
    }
}
