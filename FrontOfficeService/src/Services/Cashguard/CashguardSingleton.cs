/*
 * Wraps one cash-device integration object for the whole process and keeps a shared Status
 * snapshot that the device's callbacks update. A simple lock records which terminal currently
 * holds the drawer. Setup has a fixed order: registerEventListeners creates the integration object
 * and hooks the callbacks, initCashguardConnection opens the serial port named in configuration,
 * and loginInCashguard logs in. inicializaCashguard runs only the steps still missing, and on
 * failure it tears everything down with stopCashguard. amountDue claims the drawer, sends the
 * amount and invoice, and releases the claim on success. Amounts go to and from the device as
 * integer hundredths.
 */
using Lantavia.fo;
using System;
using System.Collections.Generic;

namespace FrontOfficeService.Services.Cashguard
{
    public class CashguardSingleton
    {
        private delegate void ShortStringParameterDelegate(short value1, string value2);
        private delegate void IntStringParameterDelegate(int value1, string value2);
        private delegate void StringParameterDelegate(string value);
        private delegate void IntIntParameterDelegate(int value1, int value2);
        private delegate void IntParameterDelegate(int value);
        private delegate void NoParameterDelegate();

        /// <summary>
        /// Device calls report success as CG_STATUS_OK. Every other return value is treated as
        /// failure, and the extInfo text becomes the error message.
        /// </summary>
        public const int CG_STATUS_OK = 0;
        public const int CG_STATUS_BUSY = 1;
        public const int CG_STATUS_ERROR = 2;
        public const int CG_STATUS_WARNING = 3;
        public const int CG_STATUS_INPUT_PARAM_ERROR = 4;
        public const int CG_STATUS_CLOSED = 5;
        public const int CG_STATUS_TIMEOUT = 6;
        public const int CG_STATUS_SENDFAILED = 7;
        public const int CG_STATUS_PAYOUT_REST = 8;
        public const int CG_STATUS_PORT_ERROR = 9;
        public const int CG_STATUS_PAYCLEAR_ERROR = 10;
        public const int CG_STATUS_PAYOUT_LIMIT = 11;
        public const int CG_STATUS_NOT_SUPPORTED = 12;
        public const int STATUS_OK = 0;
        public const int STATUS_BUSY = 1;
        public const int STATUS_ERROR = 2;
        public const int STATUS_NOCASH = 3;
        public const int MODE_CGCLOSED = 0;
        public const int MODE_CGOPENFROMCR = 1;
        public const int MODE_CGOPENFROMBO = 2;

        /// <summary>
        /// These fields keep the callback delegate objects referenced by the singleton, and the
        /// same instances are handed to RegisterEventListenersCG.
        /// </summary>
        public RalteVia.CashGuardIntegration.CgIntegrationStatusCallDelegate StatusEventDelegate;
        public RalteVia.CashGuardIntegration.CgIntegrationErrorCallDelegate ErrorEventDelegate;
        public RalteVia.CashGuardIntegration.CgIntegrationLevelWarningCallDelegate LevelWarningEventDelegate;
        public RalteVia.CashGuardIntegration.CgIntegrationCashSessionCallDelegate CashSessionEventDelegate;

        private static CashguardSingleton _instance;
        public class Parametros
        {
            public int idTPV { get; set; }
            public int idTPVTicket { get; set; }
            public int idTicket { get; set; }
            public decimal importe { get; set; }
            /// <summary>
            /// Builds the invoice text sent to the device. For example, idTPVTicket 3 and idTicket
            /// 42 give "003-00000042".
            /// </summary>
            public string factura {
                get {
                    return idTPVTicket.ToString("000") + "-" + idTicket.ToString("00000000");
                }
            }
            /// <summary>
            /// Converts the amount to integer hundredths, and the cast drops any fraction beyond
            /// cents. For example, 12.50 becomes 1250 and 12.345 becomes 1234.
            /// </summary>
            public int importeFormateadoParaCashguard
            {
                get
                {
                    return (int) (importe * 100);
                }
            }
            public string nombreCamarero { get; set; }
            public string nombreTPV { get; set; }
        }

        public class Status
        {
            /// <summary>
            /// The levels dictionary is created here, so warning callbacks can always add entries
            /// without a null check.
            /// </summary>
            public Status()
            {
                levels = new Dictionary<string, Level>();
            }
            public decimal importe { get; set; }
            public short status { get; set; }
            public short mode { get; set; }
            public int idTPVClaimed { get; set; }
            public string dateTimeTPVClaimed { get; set; }
            public Dictionary<string, Level> levels { get; set; }
        }
        public class Level
        {
            public short warningType { get; set; }
            public int denomination { get; set; }
            public int numberOf{ get; set; }
            public string typeString { get; set; }
            public string denominationString { get; set; }
            public string warningMessage { get; set; }
            public string extInfo { get; set; }
        }
        public class Resultado {
            public bool ok { get; set; }
            public int returnValue { get; set; }
            public decimal importeNecesarioCompletarOperacion { get; set; }
            public decimal importeIntroducido { get; set; }
            public decimal importeCambio { get; set; }
            public string mensajeError { get; set; }
            public Status status;
        }
        private RalteVia.CashGuardIntegration _cashGuard = null;
        /// <summary>
        /// isLoggedIn becomes true only after LoginCG succeeds and false after logout. It decides
        /// whether getStatus and amountDue must initialize first.
        /// </summary>
        private bool isLoggedIn = false;
        /// <summary>
        /// Reads the port number from configuration on first use. A value of "7" gives "COM7". An
        /// empty value, or one that ToInt turns into 0, throws. Lazy&lt;T&gt; caches that
        /// exception, so every later use of Puerto.Value throws it again.
        /// </summary>
        public Lazy<string> Puerto = new Lazy<string>(() =>
        {
            string puerto = LANTAVIASingleton.Instance.Parametros.GetValor("PuertoCajonInteligente", "SOFTWARE\\LANTAVIA\\FrontOffice");
            if (puerto.Equals("") || AccesoDatos.ToInt(puerto, 0) == 0)
            {
                throw new Exception("El número de puerto serie indicado no es correcto (" + puerto + ")");
            }
            else
            {
                return "COM" + puerto;
            }
        });
        /// <summary>
        /// This one Status object is shared by all terminals. It is updated by device callbacks and
        /// by claim and unclaim, and getStatus hands it out by reference.
        /// </summary>
        private Status _status = null;
        public CashguardSingleton()
        {
            // init delegates
            StatusEventDelegate = new RalteVia.CashGuardIntegration.CgIntegrationStatusCallDelegate(CGIntegrationStatusEvent);
            ErrorEventDelegate = new RalteVia.CashGuardIntegration.CgIntegrationErrorCallDelegate(CGIntegrationErrorEvent);
            LevelWarningEventDelegate = new RalteVia.CashGuardIntegration.CgIntegrationLevelWarningCallDelegate(CGIntegrationLevelWarningEvent);
            CashSessionEventDelegate = new RalteVia.CashGuardIntegration.CgIntegrationCashSessionCallDelegate(CGIntegrationCashSessionEvent);

            _status = new Status();
            _status.idTPVClaimed = 0;
            _status.dateTimeTPVClaimed = "";
        }

        private void CGIntegrationStatusEvent(int amount, short status, short mode)
        {
            // The device reports the amount in hundredths, so 1250 becomes 12.50.
            _status.importe = (decimal)amount / 100;
            _status.status = status;
            _status.mode = mode;
        }
        private void CGIntegrationErrorEvent(int errorCode, string errorText, string extInfo)
        {
            LANTAVIASingleton.Instance.Log("Cashguard error: " + errorText);
        }
        private void CGIntegrationLevelWarningEvent(short warningType, int denomination, short numberOf, string typeString, string denominationString, string warningMessage, string extInfo)
        {
            // Entries are keyed by denomination text and overwritten in place, so each
            // denomination keeps only its latest warning. Entries are never removed.
            var key = denomination.ToString();
            if (!_status.levels.ContainsKey(key))
            {
                _status.levels[key] = new Level();
            }
            _status.levels[key].denomination = denomination;
            _status.levels[key].warningType = warningType;
            _status.levels[key].numberOf = numberOf;
            _status.levels[key].typeString = typeString;
            _status.levels[key].denominationString = denominationString;
            _status.levels[key].warningMessage = warningMessage;
            _status.levels[key].extInfo = extInfo;
        }
        private void CGIntegrationCashSessionEvent(short infoType, int amount, string extInfo)
        {
        }
        private void registerEventListeners()
        {
            LANTAVIASingleton.Instance.Log("Cashguard: registerEventListeners");
            
            // The integration object is created only once and reused. Its existence is what
            // inicializaCashguard checks to decide whether registration and connection still have
            // to run.
            if (_cashGuard == null)
            {
                _cashGuard = new RalteVia.CashGuardIntegration();
                _cashGuard.SetVerboseLogging(true);
            }
            
            short returnValue = 0;
            string extInfo = "";
            _cashGuard.RegisterEventListenersCG(
                StatusEventDelegate,
                ErrorEventDelegate,
                LevelWarningEventDelegate,
                CashSessionEventDelegate, out returnValue, out extInfo);
            // On failure the new integration object stays assigned. inicializaCashguard then
            // relies on stopCashguard to clear it.
            if (returnValue != CG_STATUS_OK)
            {
                throw new Exception("No se han podido registrar los event listeners de Cashguard. Error:" + extInfo);
            }

            LANTAVIASingleton.Instance.Log("Cashguard: registerEventListeners OK");
        }
        private void initCashguardConnection() 
        {
            LANTAVIASingleton.Instance.Log("Cashguard: initCashguardConnection");
            // Must run after registerEventListeners, because it needs the integration object that
            // step creates.
            if (_cashGuard == null)
            {
                throw new Exception("Cashguard: No se han registrado los event listeners de Cashguard.");
            }
            LANTAVIASingleton.Instance.Log("Cashguard: Iniciando conexión con Cashguard en el puerto " + Puerto.Value);
            short returnValue = 0;
            string extInfo = "";
            // Puerto.Value may throw here if the configured port is invalid, and that exception
            // passes to the caller.
            _cashGuard.InitCG("Type:RS232;Name:" + Puerto.Value, "", out returnValue, out extInfo);
            if (returnValue != CG_STATUS_OK)
            {
                throw new Exception("No se ha podido iniciar la conexión con Cashguard. Error:" + extInfo);
            }
            LANTAVIASingleton.Instance.Log("Cashguard: initCashguardConnection OK");
        }
        private void loginInCashguard(string nombreTPV = "", string nombreCamarero = "")
        {
            LANTAVIASingleton.Instance.Log("Cashguard: initCashguardConnection");
            if (_cashGuard == null)
            {
                throw new Exception("Cashguard: No se ha inicializado la API de Cashguard.");
            }
            short returnValue = 0;
            string extInfo = "";
            _cashGuard.LoginCG(nombreTPV, nombreCamarero, out returnValue, out extInfo);
            if (returnValue != CG_STATUS_OK)
            {
                throw new Exception("No se ha podido iniciar la conexión con Cashguard. Error:" + extInfo);
            }
            // Set only after a successful login, so a failed login leaves the next call trying
            // again.
            isLoggedIn = true;
            LANTAVIASingleton.Instance.Log("Cashguard: initCashguardConnection OK");
        }
        public static CashguardSingleton Instance
        {
            get
            {
                // The instance is created on first access. The setter lets another instance
                // replace it.
                if (_instance == null)
                {
                    _instance = new CashguardSingleton();
                }
                return _instance;
            }
            set
            {
                _instance = value;
            }
        }
        public Resultado inicializaCashguard(string nombreTPV = "", string nombreCamarero = "")
        {
            LANTAVIASingleton.Instance.Log("Cashguard: inicializaCashguard");
            string mensajeError = "";
            // When Program.Fake is set, the method returns ok with an empty message and never
            // touches the device.
            if (Program.Fake)
            {
                LANTAVIASingleton.Instance.Log("Cashguard: salimos de inicializaCashguard Fake");
                return new Resultado
                {
                    mensajeError = mensajeError,
                    ok = true
                    
                };
            }
            try 
            {
                // Registration and connection run only when no integration object exists. Login
                // runs only when not logged in, so repeated calls do no extra device work.
                if (_cashGuard == null)
                {
                    registerEventListeners();
                    initCashguardConnection();
                }
                if (!isLoggedIn)
                {
                    loginInCashguard(nombreTPV, nombreCamarero);
                }
            }
            catch (Exception ex0)
            {
                LANTAVIASingleton.Instance.Log("Error al inicializar la conexión con Cashguard: " + ex0.Message);
                // Se descarta la integración a medio iniciar: la siguiente llamada la registra e inicia de nuevo
                stopCashguard();
                return new Resultado
                {
                    mensajeError = ex0.Message,
                    ok = false
                };
            }
            LANTAVIASingleton.Instance.Log("Cashguard: inicializaCashguard OK");
            // A real success returns a non-empty message. Only the Fake path returns an empty one.
            return new Resultado
            {
                mensajeError = "Conexión con Cashguard OK",
                ok = true
                
            };
        }
        public void claim(int idTPV)
        {
            // A terminal id of 0 means no terminal, so it is rejected rather than stored as a
            // holder.
            if (idTPV == 0)
            {
                throw new Exception("Es obligatorio indicar el código del TPV que va a bloquear el cajón");
            }
            
            // Claiming again from the holding terminal changes nothing and keeps the original
            // claim time. A different terminal is refused while a claim exists, and a free drawer
            // is taken with the current time.
            if (_status.idTPVClaimed == idTPV)
            {
                //nada
            }
            else if (_status.idTPVClaimed != 0 && _status.idTPVClaimed != idTPV)
            {
                throw new Exception("El cajón está bloqueado por el TPV " + _status.idTPVClaimed);
            }
            else
            {
                _status.idTPVClaimed = idTPV;
                _status.dateTimeTPVClaimed = DateTime.Now.ToString("d/M/yyyy H:mm:ss");
            }
        }
        public void unclaim(int idTPV)
        {
            short returnValue = 0;
            string extInfo = "";
            
            if (idTPV == 0)
            {
                throw new Exception("Es obligatorio indicar el código del TPV que va a desbloquear el cajón");
            }

            // Unclaiming a drawer that no terminal holds is allowed and just clears the fields
            // again.
            if (_status.idTPVClaimed != 0 && _status.idTPVClaimed != idTPV)
            {
                throw new Exception("El cajón está bloqueado por otro TPV (" + _status.idTPVClaimed + ")");
                
            }

            // The amount comes from the last status callback. When it is nonzero the device is
            // asked to return the money. If that fails, the exception is thrown before the claim
            // is cleared, so the lock stays in place.
            if (_status.importe != 0)
            {
                _cashGuard.RegretCG(1, out returnValue, out extInfo);
                if (returnValue != CG_STATUS_OK)
                {
                    throw new Exception("Error al devolver el dinero al cliente: " + extInfo);
                }
            }
            
            _status.idTPVClaimed = 0;
            _status.dateTimeTPVClaimed = "";

        }
        public void stopCashguard()
        {
            LANTAVIASingleton.Instance.Log("Cashguard: stopCashguard");
            // Logs out only when logged in, then exits and stops logging. Clearing _cashGuard
            // makes the next inicializaCashguard register and connect from scratch. Return codes
            // are ignored here. If a call throws, the exception is only logged and _cashGuard
            // keeps its value.
            if (_cashGuard != null)
            {
                try
                {
                    short returnValue = 0;
                    string extInfo = "";
                    if (isLoggedIn)
                    {
                        _cashGuard.LogoutCG(out returnValue, out extInfo);
                        isLoggedIn = false;
                    }
                    _cashGuard.ExitCG(out returnValue, out extInfo);
                    _cashGuard.StopLogging();
                    _cashGuard = null;
                    LANTAVIASingleton.Instance.Log("Conexión con cashguard detenida con éxito");
                }
                catch (Exception ex0)
                {
                    LANTAVIASingleton.Instance.Log("Error al detener la conexión con Cashguard: " + ex0.Message);
                }

            }
        }

        public string TestCashguard(Parametros parametros)
        {
            try
            {
                // inicializaCashguard returns an empty message only on the Fake path. In that case
                // the text reports the port, and reading Puerto.Value can throw into the catch
                // below.
                Resultado resultado = inicializaCashguard(parametros.nombreTPV, parametros.nombreCamarero);
                string mensajeError = resultado.mensajeError;
                if (mensajeError == "")
                {
                    mensajeError = "Conexión con Cashguard correcta en el puerto " + Puerto.Value;
                }
                return "Resultado: " + mensajeError;
            }
            catch (Exception ex0)
            {
                return ex0.Message;
            }
        }
        public Status getStatus(Parametros parametros)
        {
            // The status is only as current as the last device callback, so the device is started
            // first when not logged in.
            if (!isLoggedIn)
            {
                Resultado inicio = inicializaCashguard(parametros.nombreTPV, parametros.nombreCamarero);
                if (!inicio.ok) throw new Exception(inicio.mensajeError);
            }
            // This is the shared object itself, not a copy, so later callbacks change what the
            // caller holds.
            return _status;
        }
        public Resultado amountDue(Parametros parametros)
        {
            short returnValue = 0;
            string extInfo = "";
            int importeNecesarioCompletarOperacion = 0;
            decimal importeIntroducido = 0;
            
            Resultado resultado = new Resultado();
            try
            {
                // Starts the device when needed, then claims the drawer for this terminal. A claim
                // held by another terminal throws and ends in the catch with ok false.
                if (!isLoggedIn)
                {
                    Resultado inicio = inicializaCashguard(parametros.nombreTPV, parametros.nombreCamarero);
                    if (!inicio.ok) throw new Exception(inicio.mensajeError);
                }
                claim(parametros.idTPV);
                // The inserted amount is read before AmountDueCG, so it reflects the last status
                // callback received.
                importeIntroducido = _status.importe;
                _cashGuard.AmountDueCG(parametros.importeFormateadoParaCashguard, parametros.factura, out importeNecesarioCompletarOperacion, out returnValue, out extInfo);
                resultado.returnValue = returnValue;
                resultado.importeIntroducido = importeIntroducido;
                resultado.importeCambio = 0 ;
                // The device returns the amount still missing in hundredths, so 350 becomes 3.50.
                resultado.importeNecesarioCompletarOperacion = (decimal)importeNecesarioCompletarOperacion/100;
                resultado.ok = returnValue == CG_STATUS_OK;
                resultado.mensajeError = extInfo;
                resultado.status = _status;
                if (resultado.ok)
                {
                    // For example, 20.00 inserted against an amount of 12.50 gives 7.50 in change.
                    if (parametros.importe > 0)
                    {
                        // si el importe indicado por paràmetro es 0 es que no sabemos la cantidad exacta
                        // a pagar y por tanto no conocemos el importe del cambio
                        resultado.importeCambio = resultado.importeIntroducido - parametros.importe;
                    }
                    // The claim is released only on success. When the device returns an error, the
                    // terminal keeps the drawer locked.
                    unclaim(parametros.idTPV);
                }
            }
            catch (Exception ex0)
            {
                // The result still carries the shared status, so the caller sees the device state
                // alongside the error.
                resultado.status = _status;
                resultado.ok = false;
                resultado.mensajeError = ex0.Message;
            }
            return resultado;
        }
    }
}
