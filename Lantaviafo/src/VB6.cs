/*
 * Exposes a COM-visible object through which VB6 code calls into .NET and through which .NET sends
 * named requests back to one of several VB6 instances. Each instance is reached over a SocketsVB6
 * connection, and addSocketVB6 pings a candidate and keeps it in the SocketsVB6 list only if it
 * answers ok. EjecutaInstruccionVB6 chooses a connection under a lock on that list, marks it busy
 * and sends outside the lock. When no connection is chosen, it raises OnNETEvent or writes the
 * request to the log. The wrapper overloads derive the action name from the calling method and
 * funnel into that one path.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;
using Lantavia.fo;

namespace Lantavia.fo
{
    // Clase con métodos para ser llamados desde VB6
    [ComVisible(true)]
		[ClassInterface(ClassInterfaceType.None)]        // Explícitamente definido
		[ComSourceInterfaces(typeof(IWatchEventsNET))]

    public class VB6 : IVB6
    {
        /// <summary>
        /// Set through setCallbackReiniciarPrograma. It is invoked when no connection can be
        /// chosen, and it is passed to every EnviaPeticion call.
        /// </summary>
        private Action action_reiniciar = null;

        
        /// <summary>
        /// Pins each handheld, keyed by its OrdermanSnr, to one connection so its later requests
        /// reach the same VB6 instance. EjecutaInstruccionVB6 reads and writes it inside the lock
        /// on SocketsVB6.
        /// </summary>
        public Dictionary<int, SocketsVB6> SocketsByOrdermanSnr = new Dictionary<int, SocketsVB6>();
        
        public VB6()
        {
            // Registers this object on the singleton before any connection is created.
            LANTAVIASingleton.Instance.VB6 = this;

            if (SocketVB6 == null) {
            	SocketVB6 = new SocketsVB6(8088, "127.0.0.1");
            }


            if (SocketsVB6 == null)
            {
                SocketsVB6 = new ArrayList();
            }
           

        }

        
        /// <summary>
        /// Establece si esta nueva instancia de SocketVB6 es válido y está operativa.
        /// Si es válida/operativa, la guarda en el array de sockets.
        /// </summary>
        /// <param name="socket">La instancia de conexión.</param>
        /// <returns>true si es válida/operativa, false si no.</returns>
        public bool addSocketVB6(SocketsVB6 socket)
        {
            try
            {
                Dictionary<string, object> parametros = new Dictionary<string, object>();
                // Cleared before the ping. The ping itself carries empty parameters and no restart
                // callback.
                socket._esperar_hasta_estar_conectado = false;
                IDictionary respuesta_ping = socket.EnviaPeticion("Ping", parametros, null);
                if (respuesta_ping == null) {
                    throw new Exception("No se ha recibido respuesta del FrontOffice");
                }
                else
                {
                    // The candidate is kept only when the reply's "ok" converts to true, with
                    // false as the fallback given to ToBoolean. A reply without a true ok returns
                    // false without logging, while a null reply or a thrown error is logged.
                    if (AccesoDatos.ToBoolean(respuesta_ping["ok"], false)) {
                        // Locked because EjecutaInstruccionVB6 iterates this list under the same
                        // lock.
                        lock (SocketsVB6) SocketsVB6.Add(socket);
                        return true;
                    }
                }
            }
            catch (Exception e) {
                LANTAVIASingleton.Instance.Log("ERROR: No se puede conectar con FrontOffice en " + socket.IP.ToString() + ": " + e.Message);
            }
            return false;
        }

        // evento para notificar a un programa VB6 que ha habido una petición desde la DLL en .NET
        public event COMVB6Delegate OnNETEvent;


		/// <summary>
		/// Referencia la instancia principal de SocketsVB6.
		/// </summary>
		public SocketsVB6 SocketVB6
		{
			get;
			set;
        }

        /// <summary>
        /// Definición de todos los sockets abiertos para esta instancia de VB6.
        /// </summary>
        public ArrayList SocketsVB6
        {
            get;
            set;
        }

        // función para que VB6 llame al código .NET
        public virtual bool EjecutaInstruccionDotNET(string accion, DiccionarioNET param, ref DiccionarioNET resultado)
        {
            // A null param throws before the try, so it is not logged. A null resultado is
            // replaced with an empty dictionary.
            if (param == null)
                throw new Exception("No se ha inicializado el objeto param");


            bool retorno = true;
            try {
                if (resultado == null) resultado = new DiccionarioNET();

                // Only "Prueba" is recognised, and it does nothing but return true. Any other
                // action returns false without error.
                switch (accion)
                {
                    case "Prueba":
                        {
                            break;
                        }
                    default:
                        retorno = false;
                        break;
                }
                return retorno;
            }
            catch (Exception ex)
            {
                Log(ex.Message);
                Log(ex.StackTrace);
                throw ex;
            }
        }

        public void EjecutaInstruccionVB6Async(IDictionary param, Action<IDictionary> callback = null)
        {
            // The action name is the calling method's name, taken from the stack frame one level
            // up. This lets a method named after the VB6 action forward its parameters without
            // spelling the name out.
            string accion = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
            this.EjecutaInstruccionVB6Async(accion, param, callback);
        }



        public void EjecutaInstruccionVB6Async(string accion, IDictionary param, Action<IDictionary> callback = null)
        {
            // Log requests are not logged again here, so a Log call does not produce a further log
            // entry.
            if (LANTAVIASingleton.Instance._log != null && accion != "Log") LANTAVIASingleton.Instance._log("Async " + accion);

            IDictionary retorno = new System.Collections.Hashtable();
            // The result is captured in a closure and handed to the callback only after the task
            // finishes (null when the request failed); without a callback the result is discarded.
            var task = new System.Threading.Tasks.Task(() => {
                retorno = EjecutaInstruccionVB6(accion, param);
            });
            task.Start();
            if (callback != null) task.ContinueWith((x) => {
                callback(x.Exception == null ? retorno : null);
            });
        }



        public IDictionary EjecutaInstruccionVB6<T>(T param, string accion = "")
        {
            // When accion is empty, the calling method's name is used. The object is turned into a
            // dictionary by AccesoDatos.ToDictionary before entering the shared path.
            if (accion == "") accion = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;

            return this.EjecutaInstruccionVB6(accion, AccesoDatos.ToDictionary<T>(param));
        }

        public IDictionary EjecutaInstruccionVB6(IDictionary param)
        {
            string accion = new System.Diagnostics.StackTrace().GetFrame(1).GetMethod().Name;
            return this.EjecutaInstruccionVB6(accion, param);
        }

        /// <summary>
        /// Connections are tried in this order: the socket pinned to the request's OrdermanSnr; a
        /// busy socket already handling the same request; for a handheld, a free socket with no
        /// handhelds assigned, which is then pinned; any free socket; and finally, if the main
        /// connection exists, the last non-zombie socket in the list. Zombie sockets are skipped at
        /// every step.
        /// </summary>
        public IDictionary EjecutaInstruccionVB6(string accion, IDictionary param)
        {
            DiccionarioNET retorno = new DiccionarioNET();
            // This copy is used only when no socket is chosen, to hand OnNETEvent a
            // DiccionarioNET.
            DiccionarioNET diccionarioNET = ToDiccionarioNET(param);

            SocketsVB6 socket = null;

            lock (this.SocketsVB6)
            {

                int ordermanSnr = 0;
                if (param.Contains("OrdermanSnr"))
                {
                    // Unboxed directly, so the value must be a boxed int. A long, short or string
                    // throws InvalidCastException, and this happens outside the try below.
                    ordermanSnr = (int)param["OrdermanSnr"];
                }

                if (ordermanSnr != 0)
                {
                    try
                    {
                        if (this.SocketsByOrdermanSnr.ContainsKey(ordermanSnr))
                        {
                            socket = this.SocketsByOrdermanSnr[ordermanSnr];
                            if (socket._zombie)
                            {
                                // A pinned socket marked zombie is unpinned, and selection
                                // continues as if the handheld had none, so it can be pinned to
                                // another socket below.
                                this.SocketsByOrdermanSnr.Remove(ordermanSnr);
                                socket = null;
                            }
                        }
                    }
                    catch (Exception e) {
                        LANTAVIASingleton.Instance.Log("Error al buscar la instancia para el orderman " + ordermanSnr + ": " + e.Message);
                    }
                }

                // buscamos a ver si hay alguien manejando la misma instancia, para reaprovechar la conexión
                if (socket == null)
                {
                    foreach (SocketsVB6 instancia in this.SocketsVB6)
                    {
                        if (!instancia._zombie)
                        {
                            if (instancia.estaOcupado())
                            {
                                if (instancia.esMismaPeticion(accion, param))
                                {
                                    LANTAVIASingleton.Instance.Log("Reaprovecho socket " + instancia.IP.Port);
                                    socket = instancia;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Example: handheld 7 has no entry, and the sockets are A (busy), B (free but
                // already serving handhelds) and C (free). Handheld 7 gets C, which is marked as
                // assigned and pinned under key 7. Requests without an OrdermanSnr skip this step.
                if (socket == null && ordermanSnr != 0)
                {
                    foreach (SocketsVB6 instancia in this.SocketsVB6)
                    {
                        if (!instancia._zombie && !instancia._tiene_comanderos_asignados && !instancia.estaOcupado()) {
                            socket = instancia;
                            socket._tiene_comanderos_asignados = true;
                            this.SocketsByOrdermanSnr.Add(ordermanSnr, socket);
                            LANTAVIASingleton.Instance.Log("Asignada instancia " + socket.IP.Port + " al Orderman " + ordermanSnr);
                            break;
                        }
                    }
                }

                // buscamos un socket libre
                if (socket == null)
                {
                    foreach (SocketsVB6 instancia in this.SocketsVB6)
                    {
                        if (!instancia._zombie)
                        { 
                        if (!instancia.estaOcupado())
                        {
                            LANTAVIASingleton.Instance.Log("Uso socket libre " + instancia.IP.Port);
                            socket = instancia;
                            break;
                            }
                        }
                    }
                }

                // buscamos un socket que esté convencionalmente ocupado
                if (socket == null)
                {
                    // Every non-zombie socket was busy when the free-socket search checked it.
                    // This loop has no break, so the last one wins, and the message is logged once
                    // per candidate.
                    if (SocketVB6 != null) {
                        foreach (SocketsVB6 instancia in this.SocketsVB6)
                        {
                            if (!instancia._zombie) {
                                LANTAVIASingleton.Instance.Log("Todos están ocupados, uso socket principal " + this.SocketVB6.IP.Port);
                                socket = instancia;
                            }
                        }
                    }
                }

                // With no instance and no restart callback the request fails here, except a Log or
                // error report; with a callback, the callback runs and the request falls through
                // to the event or console path below, as Log and error do.
                if (socket == null)
                {
                    if (action_reiniciar != null)
                    {
                        action_reiniciar();
                    }
                    else if (accion != "Log" && accion != "error")
                    {
                        throw new Exception("No hay ninguna instancia disponible");
                    }
                }
                else
                {
                    // The socket is marked busy and given the action and parameters while still
                    // under the lock, so concurrent callers see it as occupied or as carrying this
                    // same request. param is the caller's dictionary and gains an "accion" key.
                    socket._ocupado = true;
                    param["accion"] = accion;
                    socket.accion = accion;
                    socket.param = param;
                }
            }

            if (socket != null)
            {
                // Sent outside the lock, so other requests can pick connections while this one
                // waits for its reply.
                return socket.EnviaPeticion(accion,param,action_reiniciar);
            }
            else
            {
                if (OnNETEvent == null)
                {
                    // Without an event handler, the request is only written through the
                    // singleton's log delegate; for example, action Abrir with mesa 4 gives
                    // "EjecutaInstruccionVB6: Abrir(mesa:4)". Log requests print nothing here,
                    // because Log has already written them to the console.
                    if (accion != "Log") {
                        string parametros = "";
                        foreach (object c in param.Keys)
                        {
                            if (parametros != "") parametros += ", ";
                            parametros += c + ":" + param[c];
                        }

                        
                        Console.ForegroundColor = ConsoleColor.DarkGreen;
                        if (LANTAVIASingleton.Instance._log != null) LANTAVIASingleton.Instance._log("EjecutaInstruccionVB6: " + accion + "(" + parametros + ")");
                        Console.ForegroundColor = ConsoleColor.White;
                    }
                }
                else OnNETEvent(accion, diccionarioNET, ref retorno);

                // Returns an empty dictionary in the console case, or whatever the event handler
                // put into it through ref.
                return retorno;
            }
        }

        /// <summary>
        /// Writes to the console first, then sends the text as a "Log" request. This never throws
        /// for lack of a connection, since EjecutaInstruccionVB6 exempts Log.
        /// </summary>
        public void Log(string log)
        {
            Console.WriteLine(log);
            DiccionarioNET p = new DiccionarioNET();
            p.Add("Log", log);
            this.EjecutaInstruccionVB6("Log", p);
        }

        /// <summary>
        /// Nothing is thrown here. The message and error are sent as an "error" request, which,
        /// like Log, does not fail when no connection is available.
        /// </summary>
        public void TrhowErrorVB6(string mensaje, string error)
        {
            var parametros = new DiccionarioNET();
            parametros.Add("mensaje", mensaje);
            parametros.Add("error", error);
            this.EjecutaInstruccionVB6("error", parametros);
        }


        // necesario para poder converti un object a DiccionarioNET ***
        private DiccionarioNET ToDiccionarioNET(IDictionary dict) {
            // Shallow copy: every key is added with the same value object as in the source.
            DiccionarioNET d = new DiccionarioNET();
            foreach (object c in dict.Keys) d.Add(c, dict[c]);
            return d;
        }

        /// <summary>
        /// Define el callback para que se ejecute en caso de un fallo irrecuperable que necesite reiniciar el VB6.
        /// </summary>
        /// <param name="callback"></param>
        public void setCallbackReiniciarPrograma(Action callback) {
            // Replaces any earlier callback. Passing null restores the exception that is thrown
            // when no connection is available.
            action_reiniciar = callback;
        }

    }
}
