/*
 * Connects the service to one or more FrontOffice instances by registering one SocketsVB6 per
 * instance on a VB6 object. Progress is reported through Program.formConfig's log, which must
 * already exist. Start catches and logs any exception, so its caller sees a normal return, while
 * Stop only clears Iniciado.
 */
using Lantavia.fo;
using System;
using System.Windows.Forms;
using System.IO;

namespace FrontOfficeService
{
    public class FrontOfficeSocketStarter
    {
        public bool Iniciado { get; set; }
        int _puertoFrontOffice;
        string _ipFrontOffice;

        public FrontOfficeSocketStarter(int puertoFrontOffice = 8089, string ipFrontOffice = "127.0.0.1")
        {
            _puertoFrontOffice = puertoFrontOffice;
            _ipFrontOffice = ipFrontOffice;
        }

        public void Stop()
        {
            Iniciado = false;

        }

        public void Start()
        {
            // Connection messages are also shown as tray balloons during Start, and this is turned
            // off again at its end, even after an exception.
            Program.formConfig.MostrarBocadilloLog = true;
            Iniciado = true;
            
            try
            {

                // FrontOfficeComandero
                VB6 v = new VB6();
                int instancias = LANTAVIASingleton.Instance.Parametros.getValorInt("InstanciasFrontOfficeComandero", "SOFTWARE\\LANTAVIA\\FrontOffice");
                // A stored count of 0 becomes 1. The first instance uses the configured port and
                // later ones use 9088 + i, so 3 instances with the default port give 8089, 9089
                // and 9090.
                if (instancias == 0)
                {
                    instancias = 1;
                }
                for (int i = 0; i < instancias; i++)
                {
                    int puertoFrontOffice = _puertoFrontOffice;
                    if (i > 0)
                    {
                        puertoFrontOffice = 9088 + i;
                    }
                    Program.formConfig.Log("Conectando con la instancia " +  (i+1).ToString() + " de FrontOffice, en el puerto " + puertoFrontOffice.ToString());
                    v.addSocketVB6(new SocketsVB6(puertoFrontOffice, _ipFrontOffice));
                }
            }
            catch (Exception ex)
            {
                Program.formConfig.Log(ex.Message);
                Program.formConfig.Log(ex.ToString());
            }

            Program.formConfig.MostrarBocadilloLog = false;
        }
    }
}
