// Stand-in for Microsoft SQL Server's ADO.NET provider (System.Data.SqlClient) for the front-office
// database: PostgreSQL reached through Npgsql, with the T-SQL forms the project's statements use
// rewritten to PostgreSQL's.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Npgsql;

namespace SqlServerStandIn
{
    public class ProveedorSqlServer : DbProviderFactory
    {
        public static readonly ProveedorSqlServer Instance = new ProveedorSqlServer();

        public override DbConnection CreateConnection() { return new ConexionSqlServer(); }
        public override DbCommand CreateCommand() { return new ComandoSqlServer(new NpgsqlCommand()); }
        public override DbParameter CreateParameter() { return new NpgsqlParameter(); }
    }

    /// <summary>
    /// Takes a SQL Server connection string (Data Source=host[,port];Initial Catalog=...;User ID=...;
    /// Password=...) and opens the PostgreSQL database of that name.
    /// </summary>
    public class ConexionSqlServer : DbConnection
    {
        internal readonly NpgsqlConnection Npgsql = new NpgsqlConnection();
        private string cadena = "";

        public override string ConnectionString
        {
            get { return cadena; }
            set
            {
                cadena = value ?? "";
                // Only Data Source, Initial Catalog, User ID and Password are read, by exactly
                // those names (case aside); SqlConnection also accepts synonyms such as Server,
                // Database, UID or PWD and honours keys like Integrated Security or Connect
                // Timeout, all of which this stub ignores.
                var sqlServer = new DbConnectionStringBuilder { ConnectionString = cadena };
                var pg = new NpgsqlConnectionStringBuilder();
                string origen = Valor(sqlServer, "Data Source");
                int coma = origen.IndexOf(',');
                pg.Host = coma < 0 ? origen : origen.Substring(0, coma).Trim();
                if (coma >= 0) pg.Port = int.Parse(origen.Substring(coma + 1).Trim());
                pg.Database = Valor(sqlServer, "Initial Catalog");
                pg.Username = Valor(sqlServer, "User ID");
                pg.Password = Valor(sqlServer, "Password");
                Npgsql.ConnectionString = pg.ConnectionString;
            }
        }

        private static string Valor(DbConnectionStringBuilder b, string clave)
        {
            object v;
            return b.TryGetValue(clave, out v) ? v.ToString() : "";
        }

        public override string Database { get { return Npgsql.Database; } }
        public override string DataSource { get { return Npgsql.DataSource; } }
        public override string ServerVersion { get { return Npgsql.ServerVersion; } }
        public override ConnectionState State { get { return Npgsql.State; } }
        public override void ChangeDatabase(string databaseName) { Npgsql.ChangeDatabase(databaseName); }
        public override void Open() { Npgsql.Open(); }
        public override void Close() { Npgsql.Close(); }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return Npgsql.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new ComandoSqlServer(Npgsql.CreateCommand()) { Conexion = this }; }
        protected override void Dispose(bool disposing) { if (disposing) Npgsql.Dispose(); base.Dispose(disposing); }
    }

    /// <summary>
    /// Runs the command text after rewriting it with TSql.APostgreSql. Parameters are Npgsql's,
    /// named @p0, @p1, ... in the text as SQL Server's are.
    /// </summary>
    public class ComandoSqlServer : DbCommand
    {
        private readonly NpgsqlCommand npgsql;
        internal ConexionSqlServer Conexion;

        public ComandoSqlServer(NpgsqlCommand comando) { npgsql = comando; }

        public override string CommandText { get; set; } = "";
        public override int CommandTimeout { get { return npgsql.CommandTimeout; } set { npgsql.CommandTimeout = value; } }
        public override CommandType CommandType { get { return npgsql.CommandType; } set { npgsql.CommandType = value; } }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get { return npgsql.UpdatedRowSource; } set { npgsql.UpdatedRowSource = value; } }
        protected override DbParameterCollection DbParameterCollection { get { return npgsql.Parameters; } }
        protected override DbTransaction DbTransaction { get { return npgsql.Transaction; } set { npgsql.Transaction = (NpgsqlTransaction)value; } }

        protected override DbConnection DbConnection
        {
            get { return Conexion; }
            set { Conexion = (ConexionSqlServer)value; npgsql.Connection = Conexion == null ? null : Conexion.Npgsql; }
        }

        private NpgsqlCommand Preparado()
        {
            // The text is rewritten on every execution and sent to PostgreSQL, so only the T-SQL
            // forms TSql handles behave as SqlCommand would; any other T-SQL reaches PostgreSQL
            // unchanged.
            npgsql.CommandText = TSql.APostgreSql(CommandText);
            return npgsql;
        }

        public override void Cancel() { npgsql.Cancel(); }
        public override void Prepare() { Preparado().Prepare(); }
        protected override DbParameter CreateDbParameter() { return npgsql.CreateParameter(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return Preparado().ExecuteReader(behavior); }
        public override int ExecuteNonQuery() { return Preparado().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return Preparado().ExecuteScalar(); }
        protected override void Dispose(bool disposing) { if (disposing) npgsql.Dispose(); base.Dispose(disposing); }
    }

    /// <summary>
    /// Rewrites only the T-SQL forms the project's statements use; everything else passes as is.
    /// Text inside quoted literals is never touched.
    /// </summary>
    public static class TSql
    {
        private const string Literal = @"'(?:[^']|'')*'";

        public static string APostgreSql(string sql)
        {
            // 5and -> 5 and (a number glued to the next keyword)
            sql = FueraDeLiterales(sql, @"\b(\d+)(and|or)\b", m => m.Groups[1].Value + " " + m.Groups[2].Value);

            // sp_name @a=1, @b='x' -> select * from sp_name(a => 1, b => 'x')
            var sp = Regex.Match(sql, @"^\s*(sp_\w+)(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (sp.Success)
                return "select * from " + sp.Groups[1].Value + "("
                    + FueraDeLiterales(sp.Groups[2].Value, @"@(\w+)\s*=", m => m.Groups[1].Value + " =>") + ")";

            // select top N rest -> select rest limit N
            var top = Regex.Match(sql, @"^\s*select\s+top\s+(\d+)\s+(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            if (top.Success)
                sql = "select " + top.Groups[2].Value + " limit " + top.Groups[1].Value;

            // convert(type, x) -> cast(x as type); convert(type, x, 108) -> to_char(x, 'HH24:MI:SS').
            // The innermost (last) one first, so nested calls see their arguments already rewritten.
            while (true)
            {
                Match ultimo = null;
                foreach (Match m in Regex.Matches(sql, Literal + @"|\bconvert\s*\(", RegexOptions.IgnoreCase))
                    if (m.Value[0] != '\'') ultimo = m;
                if (ultimo == null) return sql;
                int fin;
                var args = Argumentos(sql, ultimo.Index + ultimo.Length - 1, out fin);
                string nuevo = args.Count > 2 && args[2].Trim() == "108"
                    ? "to_char(" + args[1] + ", 'HH24:MI:SS')"
                    : "cast(" + args[1] + " as " + args[0].Trim() + ")";
                sql = sql.Substring(0, ultimo.Index) + nuevo + sql.Substring(fin + 1);
            }
        }

        private static string FueraDeLiterales(string sql, string patron, Func<Match, string> cambio)
        {
            return Regex.Replace(sql, Literal + "|" + patron, m => m.Value[0] == '\'' ? m.Value : cambio(m), RegexOptions.IgnoreCase);
        }

        // The comma-separated arguments of the parenthesis opened at 'abre'; 'fin' is its closing one.
        private static List<string> Argumentos(string sql, int abre, out int fin)
        {
            var args = new List<string>();
            int nivel = 0, desde = abre + 1;
            bool literal = false;
            for (int i = abre; i < sql.Length; i++)
            {
                char c = sql[i];
                if (c == '\'') literal = !literal;
                else if (literal) continue;
                else if (c == '(') nivel++;
                else if (c == ',' && nivel == 1) { args.Add(sql.Substring(desde, i - desde)); desde = i + 1; }
                else if (c == ')' && --nivel == 0)
                {
                    args.Add(sql.Substring(desde, i - desde));
                    fin = i;
                    return args;
                }
            }
            throw new ArgumentException("convert( sin cerrar: " + sql);
        }
    }
}
