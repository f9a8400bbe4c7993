using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace Lantavia.fo
{
    /// <summary>
    /// Diccionario que cruza la frontera COM con el programa VB6.
    /// </summary>
    [ComVisible(true)]
    public class DiccionarioNET : Hashtable
    {
    }
}
