/*
 * Maps the camareros table and adds static lookups that run raw SQL through AccesoDatos instead of
 * ActiveRecord queries. Rows whose Comandero is 'S' are treated apart: GetCamareros leaves them
 * out, while GetCamareroOrderman and hayComanderosConImpresoraBluetooth look only at those rows.
 * actualizaIdCamareroLogueado does not touch camareros at all; it writes to the maecam table over
 * the back-office connection string.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Castle.ActiveRecord;

namespace Lantavia.fo.Tablas
{
    [ActiveRecord("camareros")]
    public class camareros : ActiveRecordBase<camareros>
    {        
    /// <summary>
    /// Stays null until hayComanderosConImpresoraBluetooth first runs, then holds that answer for
    /// every later call, shared by all instances.
    /// </summary>
    private static bool? hay_comanderos_con_impresora_bluetooth = null;

        int _idCamarero;
        string _Descripcion;
        string _Imagen;
        string _Password;
        int? _idPV;
        string _Comandero;
        int? _Snr;
        int? _Autorizacion;
        string _NumeroTarjeta;
        double? _Cambio;
        int? _Idioma;
        string _comandero_impresora_bluetooth;
        string _VenderSinLlegada;
        int? _idCajon;
        string _FotoGrande;

        public static camareros GetCamarero(int idCamarero)
        {
            string sql =
                "select * from camareros " +
                "where idCamarero=" + idCamarero.ToString();
            // Returns null when no row has this id, because FirstOrDefault is used.
            return AccesoDatos.Query<camareros>(sql, "").FirstOrDefault();
        }
        public static IList<camareros> GetCamareros()
        {
            // isnull turns a NULL Comandero into '', so those rows are kept and only 'S' is
            // excluded. Results come back sorted by Descripcion.
            string sql = "select * from camareros where isnull(Comandero,'') <> 'S' order by Descripcion";
            return AccesoDatos.Query<camareros>(sql, "");
        }
        public static void actualizaIdCamareroLogueado(int deviceSerialNumber, int idCamareroLogueado)
        {
            // Nothing is written unless ComCentral(0) returns true.
            if (LANTAVIASingleton.Instance.ComCentral(0))
            {

            // Only the maecam rows for the current Empresa and Restaurante whose Snr matches this
            // serial number, compared as text, get the new id. If no row matches, nothing changes.
            string sql =
                    "update maecam set OrdermanIdCamareroLogueado = " + idCamareroLogueado.ToString() +
                    " where empresa = "+ LANTAVIASingleton.Instance.Empresa.ToString() +
                    " and       restaurante = "+ LANTAVIASingleton.Instance.Restaurante.ToString() +
                    " and       Snr='" + deviceSerialNumber.ToString() + "'";
                AccesoDatos.ExecuteNonQuery(sql, LANTAVIASingleton.Instance.GetCadenaConexionBackOffice());
            }        
        }
        public static camareros GetCamareroOrderman(int SerialNumber)
        {
            // Returns null if no row with Comandero 'S' has this snr.
            string sql =
                    "select * from camareros where isnull(Comandero,'') = 'S' and snr='" + SerialNumber.ToString() + "'";
            return AccesoDatos.Query<camareros>(sql, "").FirstOrDefault();
        }
         
        public static bool hayComanderosConImpresoraBluetooth()
        {
           // The count runs once; later calls reuse the cached answer, so rows changed after the
           // first call are not reflected.
           if (!hay_comanderos_con_impresora_bluetooth.HasValue)
           {
               string sql = "select count(*) from camareros where isnull(Comandero,'') = 'S' and comandero_impresora_bluetooth='S'";
               hay_comanderos_con_impresora_bluetooth = (AccesoDatos.QueryScalar<int>(sql, 0) != 0);
           }
           return hay_comanderos_con_impresora_bluetooth.Value;
        }
        /// <summary>
        /// The caller assigns the id; the database does not generate it.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int idCamarero { get { return _idCamarero; } set { _idCamarero = value; } }
        [Property]
        public string Descripcion { get { return _Descripcion; } set { _Descripcion = value; } }
        [Property]
        public string Imagen { get { return _Imagen; } set { _Imagen = value; } }
        [Property]
        public string Password { get { return _Password; } set { _Password = value; } }
        [Property]
        public int? idPV { get { return _idPV; } set { _idPV = value; } }
        [Property]
        public string Comandero { get { return _Comandero; } set { _Comandero = value; } }
        [Property]
        public int? Snr { get { return _Snr; } set { _Snr = value; } }
        [Property]
        public int? Autorizacion { get { return _Autorizacion; } set { _Autorizacion = value; } }
        [Property]
        public string NumeroTarjeta { get { return _NumeroTarjeta; } set { _NumeroTarjeta = value; } }
        [Property]
        public double? Cambio { get { return _Cambio; } set { _Cambio = value; } }
        [Property]
        public int? Idioma { get { return _Idioma; } set { _Idioma = value; } }
        [Property]
        public string comandero_impresora_bluetooth { get { return _comandero_impresora_bluetooth; } set { _comandero_impresora_bluetooth = value; } }
        [Property]
        public string VenderSinLlegada { get { return _VenderSinLlegada; } set { _VenderSinLlegada = value; } }
        [Property]
        public int? idCajon { get { return _idCajon; } set { _idCajon = value; } }
        [Property]
        public string FotoGrande { get { return _FotoGrande; } set { _FotoGrande = value; } }
    }
}
