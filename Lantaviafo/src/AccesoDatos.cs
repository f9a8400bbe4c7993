using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using MySqlConnector;

namespace Lantavia.fo
{
    /// <summary>
    /// Acceso a datos: SQL contra la base de datos del FrontOffice (por defecto) o contra la del
    /// BackOffice (ConnectionStringBackOffice), y funciones de conversión.
    /// </summary>
    public static class AccesoDatos
    {
        public static string ConnectionStringBackOffice { get { return LANTAVIASingleton.Instance.GetCadenaConexionBackOffice(); } }

        /// <summary>
        /// Conexión sin abrir. Cadena vacía: la base de datos del FrontOffice (SQL Server) con el
        /// proveedor ADO.NET que nombra SQLServerProveedor; cualquier otra: el BackOffice (MySQL).
        /// Los parámetros se leen en cada llamada.
        /// </summary>
        public static DbConnection CrearConexion(string connectionString = "")
        {
            if (!string.IsNullOrEmpty(connectionString))
                return new MySqlConnection(connectionString);

            Parametros p = LANTAVIASingleton.Instance.Parametros;
            string proveedor = p.GetValor("SQLServerProveedor");
            DbProviderFactory factoria = proveedor == ""
                ? SqlClientFactory.Instance
                : (DbProviderFactory)Type.GetType(proveedor, true).GetField("Instance").GetValue(null);
            DbConnection conexion = factoria.CreateConnection();
            conexion.ConnectionString = "Data Source=" + p.SQLServerExpressNombreInstancia + ";Initial Catalog=" + p.SQLServerNombreBBDD
                + ";User ID=" + p.SQLServerUser + ";Password=" + p.SQLServerPassword;
            return conexion;
        }

        // Ejecuta la sentencia con los parámetros @p0, @p1... en una conexión que se abre y se cierra aquí
        private static R Ejecuta<R>(string sql, string connectionString, object[] parametros, Func<DbCommand, R> accion)
        {
            using (DbConnection conexion = CrearConexion(connectionString))
            {
                conexion.Open();
                using (DbCommand comando = conexion.CreateCommand())
                {
                    comando.CommandText = sql;
                    for (int i = 0; i < parametros.Length; i++)
                    {
                        DbParameter p = comando.CreateParameter();
                        p.ParameterName = "@p" + i;
                        p.Value = parametros[i] ?? DBNull.Value;
                        comando.Parameters.Add(p);
                    }
                    return accion(comando);
                }
            }
        }

        // Cada fila como diccionario columna -> valor (DBNull pasa a null), en el orden del select
        private static List<KeyValuePair<string, object>[]> Filas(string sql, string connectionString, object[] parametros, int maximo = int.MaxValue)
        {
            return Ejecuta(sql, connectionString, parametros, comando =>
            {
                var filas = new List<KeyValuePair<string, object>[]>();
                using (DbDataReader lector = comando.ExecuteReader())
                {
                    while (filas.Count < maximo && lector.Read())
                    {
                        var fila = new KeyValuePair<string, object>[lector.FieldCount];
                        for (int i = 0; i < lector.FieldCount; i++)
                            fila[i] = new KeyValuePair<string, object>(lector.GetName(i), lector.IsDBNull(i) ? null : lector.GetValue(i));
                        filas.Add(fila);
                    }
                }
                return filas;
            });
        }

        /// <summary>
        /// Rellena por nombre de columna (sin distinguir mayúsculas) las propiedades de T y las del
        /// objeto de clave compuesta ID.
        /// </summary>
        public static List<T> Query<T>(string sql, string connectionString = "", bool cargarRelaciones = true, params object[] parametros)
        {
            var propiedades = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite && p.GetIndexParameters().Length == 0).ToList();
            PropertyInfo clave = propiedades.FirstOrDefault(p => p.Name == "ID" && !EsValorSimple(p.PropertyType));
            var directas = propiedades.Where(p => p != clave).ToLookup(p => p.Name, StringComparer.OrdinalIgnoreCase);
            var deLaClave = (clave == null ? new PropertyInfo[0] : clave.PropertyType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                .Where(p => p.CanWrite).ToLookup(p => p.Name, StringComparer.OrdinalIgnoreCase);

            var resultado = new List<T>();
            foreach (var fila in Filas(sql, connectionString, parametros))
            {
                T objeto = Activator.CreateInstance<T>();
                object id = null;
                foreach (var columna in fila)
                {
                    foreach (PropertyInfo p in directas[columna.Key])
                        p.SetValue(objeto, Convierte(columna.Value, p.PropertyType), null);
                    foreach (PropertyInfo p in deLaClave[columna.Key])
                    {
                        if (id == null)
                        {
                            id = Activator.CreateInstance(clave.PropertyType);
                            clave.SetValue(objeto, id, null);
                        }
                        p.SetValue(id, Convierte(columna.Value, p.PropertyType), null);
                    }
                }
                resultado.Add(objeto);
            }
            return resultado;
        }

        /// <summary>
        /// Primera columna de la primera fila; sin fila, o con NULL, el valor por defecto.
        /// </summary>
        public static T QueryScalar<T>(string sql, T valorPorDefecto = default(T), string connectionString = "", params object[] parametros)
        {
            object valor = Ejecuta(sql, connectionString, parametros, comando => comando.ExecuteScalar());
            if (valor == null || valor is DBNull) return valorPorDefecto;
            return (T)Convierte(valor, typeof(T));
        }

        /// <summary>
        /// La primera fila: ok (si la hay) y un miembro por columna.
        /// </summary>
        public static dynamic QueryDynamic(string sql, string connectionString = "", params object[] parametros)
        {
            var fila = Filas(sql, connectionString, parametros, 1).FirstOrDefault();
            var columnas = (fila ?? new KeyValuePair<string, object>[0]).ToList();
            columnas.Add(new KeyValuePair<string, object>("ok", fila != null));
            return new FilaDinamica(columnas);
        }

        public static IEnumerable<dynamic> QueryDynamicList(string sql, string connectionString = "", params object[] parametros)
        {
            return Filas(sql, connectionString, parametros).Select(f => (dynamic)new FilaDinamica(f)).ToList();
        }

        public static int ExecuteNonQuery(string sql, string connectionString = "", params object[] parametros)
        {
            return Ejecuta(sql, connectionString, parametros, comando => comando.ExecuteNonQuery());
        }

        /// <summary>
        /// Fila de QueryDynamic/QueryDynamicList: como un ExpandoObject (admite miembros nuevos), pero
        /// sin distinguir mayúsculas en los nombres, como las columnas de SQL Server.
        /// </summary>
        public class FilaDinamica : DynamicObject
        {
            private readonly Dictionary<string, object> valores = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            public FilaDinamica(IEnumerable<KeyValuePair<string, object>> columnas)
            {
                foreach (var c in columnas) valores[c.Key] = c.Value;
            }

            public override bool TryGetMember(GetMemberBinder binder, out object result) { return valores.TryGetValue(binder.Name, out result); }
            public override bool TrySetMember(SetMemberBinder binder, object value) { valores[binder.Name] = value; return true; }
            public override IEnumerable<string> GetDynamicMemberNames() { return valores.Keys; }
        }

        private static bool EsValorSimple(Type tipo)
        {
            Type t = Nullable.GetUnderlyingType(tipo) ?? tipo;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(DateTime) || t == typeof(TimeSpan);
        }

        /// <summary>
        /// Valor de una columna al tipo de la propiedad: NULL da null o el valor por defecto; los
        /// textos con número admiten . o , decimal.
        /// </summary>
        private static object Convierte(object valor, Type tipo)
        {
            Type t = Nullable.GetUnderlyingType(tipo) ?? tipo;
            if (valor == null || valor is DBNull)
                return tipo.IsValueType && t == tipo ? Activator.CreateInstance(tipo) : null;
            if (t.IsInstanceOfType(valor)) return valor;
            if (t == typeof(bool)) return ToBoolean(valor);
            if (t.IsEnum) return Enum.ToObject(t, Convert.ToInt32(valor, CultureInfo.InvariantCulture));
            if (valor is string && t != typeof(DateTime)) return Convert.ChangeType(ToDecimal(valor, 0), t, CultureInfo.InvariantCulture);
            return Convert.ChangeType(valor, t, CultureInfo.InvariantCulture);
        }

        public static int ToInt(object valor, int porDefecto = 0)
        {
            int resultado;
            return int.TryParse(Convert.ToString(valor), out resultado) ? resultado : porDefecto;
        }

        /// <summary>
        /// bool tal cual; texto "true"/"false", "S"/"N" o número (distinto de 0 es true); cualquier otra cosa, porDefecto.
        /// </summary>
        public static bool ToBoolean(object valor, bool porDefecto = false)
        {
            if (valor is bool) return (bool)valor;
            bool b;
            decimal d;
            string texto = Convert.ToString(valor, System.Globalization.CultureInfo.InvariantCulture);
            if (texto == "S" || texto == "N") return texto == "S";
            if (bool.TryParse(texto, out b)) return b;
            if (decimal.TryParse(texto, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out d)) return d != 0;
            return porDefecto;
        }

        public static decimal ToDecimal(object valor, decimal porDefecto)
        {
            if (valor == null || valor is DBNull) return porDefecto;
            if (valor is string)
            {
                decimal numero;
                return TextoADecimal((string)valor, out numero) ? numero : porDefecto;
            }
            return Convert.ToDecimal(valor, CultureInfo.InvariantCulture);
        }

        public static decimal ToDecimal(this float valor) { return Convert.ToDecimal(valor); }

        public static float ToFloat(object valor, float porDefecto) { return (float)ToDecimal(valor, (decimal)porDefecto); }

        /// <summary>
        /// Número decimal de un texto con . o , decimal. Texto vacío: null si nuloSiVacio, 0 si no (lo
        /// que necesitan los que lo asignan a un decimal).
        /// </summary>
        public static dynamic ToNumber(string texto, bool nuloSiVacio = false)
        {
            if (string.IsNullOrWhiteSpace(texto))
            {
                if (nuloSiVacio) return null;
                return 0m;
            }
            return decimal.Parse(texto.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static bool TextoADecimal(string texto, out decimal numero)
        {
            return decimal.TryParse((texto ?? "").Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out numero);
        }

        /// <summary>
        /// Número para SQL: punto decimal y sin separador de miles ("N2" da dos decimales).
        /// </summary>
        public static string ToStringNumber(this decimal valor, string formato)
        {
            if (formato.StartsWith("N", StringComparison.OrdinalIgnoreCase)) formato = "F" + formato.Substring(1);
            return valor.ToString(formato, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Literal de fecha para SQL, entre comillas: '20261213' o, con separador "-", '2026-12-13';
        /// con la hora si no es soloFecha.
        /// </summary>
        public static string ToStringDateSQLFormat(DateTime fecha, bool soloFecha = true, string separador = "")
        {
            string formato = "yyyy" + separador + "MM" + separador + "dd" + (soloFecha ? "" : " HH:mm:ss");
            return "'" + fecha.ToString(formato, CultureInfo.InvariantCulture) + "'";
        }

        // No hay tabla de traducciones: el texto tal cual
        public static string Traduce(string texto) { return texto; }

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
        public static string ToStringDateSQLFormat(this DateTime fecha) { return fecha.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
        public static string ToStringHourSQLFormat(this DateTime fecha) { return fecha.ToString("HH:mm:ss", CultureInfo.InvariantCulture); }
    }

    public static class SqlHelper
    {
        /// <summary>
        /// Literal numérico para SQL, con punto decimal (entre comillas si se pide).
        /// </summary>
        public static string GetSqlValorFormateado(this decimal valor, string textoSiNulo = "NULL", bool entreComillas = false)
        {
            string texto = valor.ToString(CultureInfo.InvariantCulture);
            return entreComillas ? "'" + texto + "'" : texto;
        }
    }

    /// <summary>
    /// Tipos de comunicación con el servidor central.
    /// </summary>
    public static class Comunicaciones
    {
        public const int insertar = 0;
    }
}
