/*
 * Declares the COM-visible contracts that pass an action name, a DiccionarioNET of parameters and
 * a by-reference DiccionarioNET result, plus a delegate of the same shape and a logging interface.
 */
using System;
using System.Runtime.InteropServices;

namespace Lantavia.fo
{
    /// <summary>
    /// InterfaceIsIDispatch exposes this interface to COM callers only through late-bound IDispatch
    /// calls.
    /// </summary>
    [ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWatchEventsNET
    {
        void OnNETEvent
        (
            [In]
            string accion, 
            [In]
            DiccionarioNET param,
            [In, Out]
            ref DiccionarioNET resultado

        );
    }

    public delegate void COMVB6Delegate( String accion, DiccionarioNET param, ref DiccionarioNET resultado);

    [ComVisible(true)]
    public interface IVB6
    {
        bool EjecutaInstruccionDotNET(String accion, DiccionarioNET param, ref DiccionarioNET resultado);
    }
    public interface ILogger
    {
        void Log(String mensaje);
    }
}
