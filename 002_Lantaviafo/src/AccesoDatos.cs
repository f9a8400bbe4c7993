using System;
using System.Collections;
using System.Collections.Generic;

namespace Lantavia.fo
{
    /// <summary>
    /// Acceso a datos: SQL contra la base de datos del FrontOffice (por defecto) o contra la del
    /// BackOffice (ConnectionStringBackOffice), y funciones de conversión.
    /// </summary>
    public static class AccesoDatos
    {
        public static string ConnectionStringBackOffice { get { return LANTAVIASingleton.Instance.GetCadenaConexionBackOffice(); } }

        public static List<T> Query<T>(string sql, string connectionString = "", bool cargarRelaciones = true, params object[] parametros) { throw new NotImplementedException(); }
        public static T QueryScalar<T>(string sql, T valorPorDefecto = default(T), string connectionString = "", params object[] parametros) { throw new NotImplementedException(); }
        public static dynamic QueryDynamic(string sql, string connectionString = "", params object[] parametros) { throw new NotImplementedException(); }
        public static IEnumerable<dynamic> QueryDynamicList(string sql, string connectionString = "", params object[] parametros) { throw new NotImplementedException(); }
        public static int ExecuteNonQuery(string sql, string connectionString = "", params object[] parametros) { throw new NotImplementedException(); }

        public static int ToInt(object valor, int porDefecto = 0)
        {
            int resultado;
            return int.TryParse(Convert.ToString(valor), out resultado) ? resultado : porDefecto;
        }
        /// <summary>
        /// bool tal cual; texto "true"/"false" o número (distinto de 0 es true); cualquier otra cosa, porDefecto.
        /// </summary>
        public static bool ToBoolean(object valor, bool porDefecto = false)
        {
            if (valor is bool) return (bool)valor;
            bool b;
            decimal d;
            string texto = Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture);
            if (bool.TryParse(texto, out b)) return b;
            if (decimal.TryParse(texto, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d)) return d != 0;
            return porDefecto;
        }
        public static decimal ToDecimal(object valor, decimal porDefecto) { throw new NotImplementedException(); }
        public static decimal ToDecimal(this float valor) { throw new NotImplementedException(); }
        public static float ToFloat(object valor, float porDefecto) { throw new NotImplementedException(); }
        public static dynamic ToNumber(string texto, bool nuloSiVacio = true) { throw new NotImplementedException(); }
        public static string ToStringNumber(this decimal valor, string formato) { throw new NotImplementedException(); }
        public static string ToStringDateSQLFormat(DateTime fecha, bool soloFecha = true, string separador = "") { throw new NotImplementedException(); }
        public static string Traduce(string texto) { throw new NotImplementedException(); }
        /// <summary>
        /// Copia de las entradas de un diccionario, o de las propiedades públicas de un objeto, para enviarla al VB6.
        /// </summary>
        public static IDictionary ToDictionary<T>(T objeto)
        {
            var d = new Dictionary<string, object>();
            IDictionary origen = objeto as IDictionary;
            if (origen != null) foreach (object c in origen.Keys) d[c.ToString()] = origen[c];
            else foreach (var p in objeto.GetType().GetProperties()) d[p.Name] = p.GetValue(objeto, null);
            return d;
        }
    }

    /// <summary>
    /// Formatos de fecha y hora sin comillas, para componer literales de fecha en SQL.
    /// </summary>
    public static class ExtensionesFecha
    {
        public static string ToStringDateSQLFormat(this DateTime fecha) { throw new NotImplementedException(); }
        public static string ToStringHourSQLFormat(this DateTime fecha) { throw new NotImplementedException(); }
    }

    public static class SqlHelper
    {
        public static string GetSqlValorFormateado(this decimal valor, string textoSiNulo = "NULL", bool entreComillas = false) { throw new NotImplementedException(); }
    }

    /// <summary>
    /// Tipos de comunicación con el servidor central.
    /// </summary>
    public static class Comunicaciones
    {
        public const int insertar = 0;
    }
}
