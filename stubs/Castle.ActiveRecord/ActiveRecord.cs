// Stand-in for Castle ActiveRecord (not served by the package registry here): only the members
// that the project calls. It maps the attributes to plain SQL over the same connection as
// Lantavia.fo.AccesoDatos; no NHibernate.
//
// Start-up: ActiveRecordStarter.Initialize(connectionFactory, types). The factory returns a new,
// unopened DbConnection for those types; each operation opens its own and closes it.
// Table = the [ActiveRecord] name, column = property name, both unquoted. Parameters are named
// @p0, @p1, ...
// No session state: any instance with its key set (also one filled by other code) can be saved
// or deleted.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Castle.ActiveRecord
{
    public enum PrimaryKeyType { Assigned, Native }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActiveRecordAttribute : Attribute
    {
        public ActiveRecordAttribute() { }
        public ActiveRecordAttribute(string table) { Table = table; }
        public string Table { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyAttribute : Attribute
    {
        public bool NotNull { get; set; }
        // A column that is also in the key is written once, as part of the key (see Writable).
        public bool Insert { get; set; } = true;
        public bool Update { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute() { }
        public PrimaryKeyAttribute(PrimaryKeyType type) { Generator = type; }
        public PrimaryKeyType Generator { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class CompositeKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class KeyPropertyAttribute : Attribute { }

    public static class ActiveRecordStarter
    {
        private static readonly object bloqueo = new object();
        private static Dictionary<Type, Mapping> mapeos = new Dictionary<Type, Mapping>();

        public static bool IsInitialized { get { return mapeos.Count > 0; } }

        /// <summary>
        /// Registers the [ActiveRecord] types over the connection factory. Calling it again adds
        /// types, or maps them again with the new factory.
        /// </summary>
        public static void Initialize(Func<DbConnection> connectionFactory, params Type[] types)
        {
            lock (bloqueo)
            {
                var nuevos = new Dictionary<Type, Mapping>(mapeos);
                foreach (Type t in types) nuevos[t] = new Mapping(t, connectionFactory);
                mapeos = nuevos;
            }
        }

        internal static Mapping MappingOf(Type t)
        {
            Mapping m;
            if (!mapeos.TryGetValue(t, out m))
                throw new InvalidOperationException("An ActiveRecord class (" + t.Name + ") was used but the framework seems not to be properly initialized. Did you forget about ActiveRecordStarter.Initialize() ?");
            return m;
        }
    }

    /// <summary>
    /// A mapped column: the key's (on the entity or inside its composite key object) or a property.
    /// </summary>
    internal class Column
    {
        public string Name;
        public Type Type;
        public Func<object, object> Get;
        public Action<object, object> Set;
    }

    internal class Mapping
    {
        public readonly string Table;
        public readonly List<Column> Key = new List<Column>();
        public readonly List<Column> Properties = new List<Column>();
        public readonly bool Native;
        public readonly bool Composite;
        private readonly Func<DbConnection> crearConexion;

        public Mapping(Type t, Func<DbConnection> connectionFactory)
        {
            crearConexion = connectionFactory;
            var ar = (ActiveRecordAttribute)t.GetCustomAttributes(typeof(ActiveRecordAttribute), false).FirstOrDefault();
            Table = ar != null && ar.Table != null ? ar.Table : t.Name;
            foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var pk = (PrimaryKeyAttribute)p.GetCustomAttributes(typeof(PrimaryKeyAttribute), true).FirstOrDefault();
                if (pk != null)
                {
                    Native = pk.Generator == PrimaryKeyType.Native;
                    Key.Add(Simple(p));
                }
                else if (p.IsDefined(typeof(CompositeKeyAttribute), true))
                {
                    PropertyInfo id = p;
                    Composite = true;
                    foreach (PropertyInfo kp in p.PropertyType.GetProperties().Where(k => k.IsDefined(typeof(KeyPropertyAttribute), true)))
                    {
                        PropertyInfo k = kp;
                        Key.Add(new Column
                        {
                            Name = k.Name,
                            Type = k.PropertyType,
                            Get = o => k.GetValue(id.GetValue(o, null), null),
                            Set = (o, v) =>
                            {
                                object clave = id.GetValue(o, null);
                                if (clave == null) id.SetValue(o, clave = Activator.CreateInstance(id.PropertyType), null);
                                k.SetValue(clave, v, null);
                            }
                        });
                    }
                }
                else if (p.IsDefined(typeof(PropertyAttribute), true))
                    Properties.Add(Simple(p));
            }
        }

        public DbConnection Open()
        {
            DbConnection c = crearConexion();
            c.Open();
            return c;
        }

        private static Column Simple(PropertyInfo p)
        {
            return new Column { Name = p.Name, Type = p.PropertyType, Get = o => p.GetValue(o, null), Set = (o, v) => p.SetValue(o, v, null) };
        }

        /// <summary>
        /// Columns to write besides the key: a property mapped to a key column too is written once,
        /// as part of the key.
        /// </summary>
        public IEnumerable<Column> Writable
        {
            get { return Properties.Where(c => !Key.Any(k => string.Equals(k.Name, c.Name, StringComparison.OrdinalIgnoreCase))); }
        }

        public string KeyWhere(int desde)
        {
            return string.Join(" and ", Key.Select((k, i) => k.Name + "=@p" + (desde + i)));
        }

        public string OrderBy { get { return " order by " + string.Join(", ", Key.Select(k => k.Name)); } }

        public object Read(DbDataReader r, Type t)
        {
            object o = Activator.CreateInstance(t);
            var ordinales = Enumerable.Range(0, r.FieldCount).ToDictionary(i => r.GetName(i), i => i, StringComparer.OrdinalIgnoreCase);
            foreach (Column c in Key.Concat(Properties))
            {
                int i;
                if (ordinales.TryGetValue(c.Name, out i)) c.Set(o, Convert(r.IsDBNull(i) ? null : r.GetValue(i), c.Type));
            }
            return o;
        }

        private static object Convert(object v, Type t)
        {
            Type u = Nullable.GetUnderlyingType(t) ?? t;
            if (v == null) return t.IsValueType && u == t ? Activator.CreateInstance(t) : null;
            return u.IsInstanceOfType(v) ? v : System.Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
        }
    }

    public abstract class ActiveRecordBase<T> where T : class
    {
        private static DbCommand Command(DbConnection c, string sql, IEnumerable<object> values)
        {
            DbCommand cmd = c.CreateCommand();
            cmd.CommandText = sql;
            int i = 0;
            foreach (object v in values)
            {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@p" + i++;
                p.Value = v ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
            return cmd;
        }

        private static T[] Select(string where, params object[] values)
        {
            Mapping m = ActiveRecordStarter.MappingOf(typeof(T));
            var result = new List<T>();
            using (DbConnection c = m.Open())
            using (DbCommand cmd = Command(c, "select * from " + m.Table + where + m.OrderBy, values))
            using (DbDataReader r = cmd.ExecuteReader())
                while (r.Read()) result.Add((T)m.Read(r, typeof(T)));
            return result.ToArray();
        }

        public static T[] FindAll() { return Select(""); }

        /// <summary>
        /// The id is the key value, or the composite key object.
        /// </summary>
        public static T TryFind(object id)
        {
            Mapping m = ActiveRecordStarter.MappingOf(typeof(T));
            object[] values = m.Composite
                ? m.Key.Select(k => id.GetType().GetProperty(k.Name).GetValue(id, null)).ToArray()
                : new[] { id };
            return Select(" where " + m.KeyWhere(0), values).FirstOrDefault();
        }

        public static T Find(object id)
        {
            T r = TryFind(id);
            if (r == null) throw new Exception("Could not find " + typeof(T).Name + " with id " + id);
            return r;
        }

        public static T[] FindAllByProperty(string property, object value)
        {
            return Select(" where " + property + "=@p0", value);
        }

        /// <summary>
        /// Update by key; when no row has that key, insert. A Native key still at its default is
        /// left to the database, and the generated value is read back.
        /// </summary>
        public virtual void Save()
        {
            Mapping m = ActiveRecordStarter.MappingOf(typeof(T));
            var set = m.Writable.ToList();
            var key = m.Key.Select(k => k.Get(this)).ToList();
            bool generated = m.Native && System.Convert.ToInt64(key[0]) == 0;
            using (DbConnection c = m.Open())
            {
                if (!generated)
                {
                    string sql = set.Count > 0
                        ? "update " + m.Table + " set " + string.Join(", ", set.Select((s, i) => s.Name + "=@p" + i)) + " where " + m.KeyWhere(set.Count)
                        : "select count(*) from " + m.Table + " where " + m.KeyWhere(0);
                    using (DbCommand cmd = Command(c, sql, set.Select(s => s.Get(this)).Concat(key)))
                        if ((set.Count > 0 ? cmd.ExecuteNonQuery() : System.Convert.ToInt32(cmd.ExecuteScalar())) > 0) return;
                }
                var columns = (generated ? set : m.Key.Concat(set)).ToList();
                string insert = "insert into " + m.Table + " (" + string.Join(", ", columns.Select(s => s.Name)) + ") values ("
                    + string.Join(", ", columns.Select((s, i) => "@p" + i)) + ")";
                using (DbCommand cmd = Command(c, insert, columns.Select(s => s.Get(this))))
                    cmd.ExecuteNonQuery();
                if (generated)
                    using (DbCommand cmd = Command(c, "select scope_identity()", new object[0]))
                        m.Key[0].Set(this, System.Convert.ChangeType(cmd.ExecuteScalar(), Nullable.GetUnderlyingType(m.Key[0].Type) ?? m.Key[0].Type, CultureInfo.InvariantCulture));
            }
        }

        public virtual void Delete()
        {
            Mapping m = ActiveRecordStarter.MappingOf(typeof(T));
            using (DbConnection c = m.Open())
            using (DbCommand cmd = Command(c, "delete from " + m.Table + " where " + m.KeyWhere(0), m.Key.Select(k => k.Get(this))))
                cmd.ExecuteNonQuery();
        }
    }
}
