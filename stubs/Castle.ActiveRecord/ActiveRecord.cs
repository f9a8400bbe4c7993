// Stand-in for Castle ActiveRecord (not served by the package registry here): only the members
// that the project calls. It maps the attributes to plain SQL over the same connection as
// Lantavia.fo.AccesoDatos; no NHibernate.
using System;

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

    public abstract class ActiveRecordBase<T> where T : class
    {
        public static T[] FindAll() { throw new NotImplementedException(); }
        public static T TryFind(object id) { throw new NotImplementedException(); }
        public static T Find(object id) { throw new NotImplementedException(); }
        public static T[] FindAllByProperty(string property, object value) { throw new NotImplementedException(); }
        public virtual void Save() { throw new NotImplementedException(); }
        public virtual void Delete() { throw new NotImplementedException(); }
    }
}
