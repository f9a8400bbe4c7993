/*
 * Reads and writes front-office settings as string values under a registry key, by default
 * SOFTWARE\LANTAVIA\FrontOffice, in either HKEY_LOCAL_MACHINE or HKEY_CURRENT_USER depending on
 * one instance flag. GetValor is the single read path, and every property calls it on each access,
 * so nothing is cached and a registry change is seen on the next read. The typed properties parse
 * that string, and some substitute defaults for empty values. setUsarCurrentUser must be called
 * before any read or write meant for the user hive.
 */
using Microsoft.Win32;
using System;

namespace Lantavia.fo
{
	public class Parametros
	{

        #region Claves de Registro Constantes para recuperar los valores
        const String CLAVE_REGISTRO_FRONT = @"SOFTWARE\LANTAVIA\FrontOffice";
        #endregion


        /// <summary>
        /// False selects HKEY_LOCAL_MACHINE and true selects HKEY_CURRENT_USER, for both SetValor
        /// and GetValor. The flag is per instance, so two Parametros objects can read different
        /// hives.
        /// </summary>
        private bool usar_current_user = false;


        /// <summary>
        /// Stores the value as a string registry value, creating the key path if it does not exist.
        /// When valor is omitted, an empty string is written.
        /// </summary>
        public void SetValor(String parametro, String valor = "", String claveRegistro = CLAVE_REGISTRO_FRONT)
        {
            RegistryKey claveDestino = null;

            // Both read and write choose the hive from the same flag; a missing key is created
            // when writing.
            if (usar_current_user)
            {
                claveDestino = Registry.CurrentUser.CreateSubKey(claveRegistro);
            }
            else
            {
                claveDestino = Registry.LocalMachine.CreateSubKey(claveRegistro);
            }

            claveDestino.SetValue(parametro, valor);
            claveDestino.Close();
        }

        /// <summary>
        /// Opens the key read-only. It returns "" when the key is absent (OpenSubKey gives null) or
        /// the value is absent (GetValue gives null). Otherwise it returns the value's ToString, so
        /// a DWORD 5 reads as "5".
        /// </summary>
        public String GetValor(String parametro, String claveRegistro = CLAVE_REGISTRO_FRONT)
        {
            String ret = "";
            RegistryKey claveDestino = null;
            
            if (usar_current_user)
            {
                claveDestino = Registry.CurrentUser.OpenSubKey(claveRegistro);
            }
            else
            {
                claveDestino = Registry.LocalMachine.OpenSubKey(claveRegistro);
            }

            if (claveDestino != null)
            {
                Object val = claveDestino.GetValue(parametro);
                if(val!=null) ret = val.ToString();
            }

            // The key is closed only when it was opened. The value has already been turned into a
            // string, so closing does not affect ret.
            if (claveDestino != null) claveDestino.Close();

            return ret;
            
        }

        /// <summary>
        /// A missing or empty value becomes 0. Any other text must parse as an Int32, so "abc" or
        /// "1.5" throws FormatException, and a number outside Int32 range throws OverflowException.
        /// </summary>
        public int getValorInt(String parametro, String claveRegistro = CLAVE_REGISTRO_FRONT)
        {

            String valor = GetValor(parametro, claveRegistro);
            if (valor == "")
            {
                return 0;
            }
            else
                return Int32.Parse(valor);
        }

        #region Fecha
        public int SesionAbierta
        {
            get
            {
                // Read from the Fecha subkey, while SesionActual below reads the main key.
                String valor = GetValor("SesionAbierta", @"SOFTWARE\LANTAVIA\FrontOffice\Fecha");
                // Unlike getValorInt, this and the other int properties parse directly, so a
                // missing value ("") throws FormatException instead of yielding 0.
                return Int32.Parse(valor);
            }
        }
        public int SesionActual
        {
            get
            {
                String valor = GetValor("SesionActual", CLAVE_REGISTRO_FRONT);
                return Int32.Parse(valor);
            }
        }
        public DateTime FechaActual
        {
            get
            {
                String fecha = GetValor("FechaActual", @"SOFTWARE\LANTAVIA\FrontOffice\Fecha");
                // DateTime.Parse uses the current culture, so the same stored text can yield
                // different dates on machines with different regional settings.
                return DateTime.Parse(fecha);
            }
        }
        #endregion


        #region VALORES
        public int TarifaDefecto
        {
            get
            {
                return Int32.Parse(GetValor("TarifaDefecto"));
            }
        }
        public int Divisa
        {
            get
            {
                return Int32.Parse(GetValor("Divisa"));
            }
        }
        public int Idioma
        {
            get
            {
                return Int32.Parse(GetValor("Idioma"));
            }
        }
        public int SubSesion
        {
            get
            {
                return Int32.Parse(GetValor("SubSesion"));
            }
        }
        public String VersionMysql
        {
            get
            {
                return (GetValor("VersionMysql"));
            }
        }
        public String IPSERVIDOR
        {
            get
            {
                return (GetValor("IPSERVIDOR"));
            }
        }
        public String IPAPACHE
        {
            get
            {
                // The property and the registry value have different names: IPAPACHE reads
                // IpBackOffice.
                return (GetValor("IpBackOffice"));
            }
        }
        public String TPV
        {
            get
            {
                return (GetValor("TPV"));
            }
        }
        public String TPVCobro
        {
            get
            {
                // A stored "0" falls back to TPV, but an empty or missing TPVCobro returns ""
                // rather than TPV. For example, TPV=2 with TPVCobro=0 gives "2", while TPVCobro=5
                // gives "5".
                if (GetValor("TPVCobro") == "0")
                {
                    return (GetValor("TPV"));
                }
                else
                {
                    return (GetValor("TPVCobro"));
                }
            }
        }
        public String EMPRESA
        {
            get
            {
                return (GetValor("EMPRESA"));
            }
        }
        public String RESTAURANTE
        {
            get
            {
                return (GetValor("RESTAURANTE"));
            }
        }
        public String OrdermanBotonVisTicket
        {
            get
            {
                return (GetValor("OrdermanBotonVisTicket"));
            }
        }
        public String OrdermanCerrarMesaCero
        {
            get
            {
                return (GetValor("OrdermanCerrarMesaCero"));
            }
        }
        public String OrdermanCobroEfectivo
        {
            get
            {
                return (GetValor("OrdermanCobroEfectivo"));
            }
        }
        public String OrdermanTodasMesas
        {
            get
            {
                return (GetValor("OrdermanTodasMesas"));
            }
        }
        public String OrdermanImprimirAlSalir
        {
            get
            {
                return (GetValor("OrdermanImprimirAlSalir"));
            }
        }
        public String SalaComanderos
        {
            get
            {
                return (GetValor("SalaComanderos"));
            }
        }
        public String SqlServer2005
        {
            get
            {
                // The value name is capitalised differently from the property; registry value
                // names are case-insensitive on Windows.
                return (GetValor("SQLServer2005"));
            }
        }
        public String SistemaMarchadosServidos
        {
            get
            {
                return (GetValor("SistemaMarchadosServidos"));
            }
        }
        public String PermitirMarcharServirTipoPlato
        {
            get
            {
                return (GetValor("PermitirMarcharServirTipoPlato"));
            }
        }

        public String idSkin
        {
            get
            {
                String valor = GetValor("idSkin");
                // Empty becomes "0", so callers always get a non-empty string, though not
                // necessarily a numeric one.
                if (valor == "")
                {
                    valor = "0";
                }
                return valor;
            }
        }
        #endregion


        #region SQLServer
        public String SQLServerExpressNombreInstancia
        {
            get
            {
                // Each SQL Server property substitutes a built-in default when its value is empty.
                // Each one reads the registry twice, once to test and once to return.
                if (GetValor("SQLServerExpressNombreInstancia") == "")
                    return @"(local)\SQLExpress";
                return GetValor("SQLServerExpressNombreInstancia");
            }
        }

        public String SQLServerUser
        {
            get
            {
                if (GetValor("SQLServerUser") == "")
                    return "sa";
                return GetValor("SQLServerUser");
            }
        }
        public String SQLServerPassword
        {
            get
            {
                if (GetValor("SQLServerPassword") == "")
                    return "<SQLSERVER_PASSWORD>";
                return GetValor("SQLServerPassword");
            }
        }

        /// <summary>
        /// The base name defaults to FrontOffice. When PermitirVariosTPVSSimultaneamente is "1",
        /// the TPV value is appended with no separator, so base FrontOffice with TPV 3 gives
        /// FrontOffice3, and terminals with different TPV values use different names. Any other
        /// flag value, including empty, leaves the base name unchanged.
        /// </summary>
        public String SQLServerNombreBBDD
        {
            get
            {
                String nombreBBDD = "";
                if (GetValor("SQLServerNombreBBDD") == "")
                    nombreBBDD = "FrontOffice";
                else
                    nombreBBDD = GetValor("SQLServerNombreBBDD");

                if (GetValor("PermitirVariosTPVSSimultaneamente") == "1")
                {
                    nombreBBDD = nombreBBDD + TPV;
                }
                return nombreBBDD;
            }
        }


        #endregion

        /// <summary>
        /// Switches the hive for every later read and write made through this instance.
        /// </summary>
        public void setUsarCurrentUser(Boolean current_user)
        {
            this.usar_current_user = current_user;
        }

        public Boolean getUsarCurrentUser()
        {
            return this.usar_current_user;
        }
    }
}
