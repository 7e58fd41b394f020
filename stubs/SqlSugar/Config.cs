// Stand-in for SqlSugar (served by no registry), written from the repo's callers: the connection
// settings, the Aop hooks with their models, parameters and the small value types.
using System.Reflection;

namespace SqlSugar
{
    public enum DbType { Sqlite }
    public enum InitKeyType { Attribute }
    public enum OrderByType { Asc, Desc }
    public enum DataFilterType { InsertByObject, UpdateByObject }
    public enum DiffType { insert, update, delete }

    public class ConnectionConfig
    {
        public DbType DbType { get; set; }
        public string ConnectionString { get; set; }
        /// <summary>Each operation opens its own connection and closes it when done.</summary>
        public bool IsAutoCloseConnection { get; set; }
        public InitKeyType InitKeyType { get; set; }
        public ConnMoreSettings MoreSettings { get; set; }
    }

    public class ConnMoreSettings
    {
        public bool IsAutoRemoveDataCache { get; set; }
        public bool SqliteCodeFirstEnableDefaultValue { get; set; }
        public bool SqliteCodeFirstEnableDescription { get; set; }
        /// <summary>CodeFirst.InitTables drops the columns of a table that no property maps any more.</summary>
        public bool SqliteCodeFirstEnableDropColumn { get; set; }
    }

    public class SugarParameter
    {
        public SugarParameter(string name, object value) { ParameterName = name; Value = value; }
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Carries a value out of an async call (the total row count of a page).</summary>
    public class RefAsync<T>
    {
        public T Value { get; set; }
        public static implicit operator RefAsync<T>(T value) => new RefAsync<T> { Value = value };
    }

    public class AopProvider
    {
        /// <summary>Called with each statement and its parameters before it runs.</summary>
        public Action<string, SugarParameter[]> OnLogExecuting { get; set; }
        /// <summary>Called once per column of each entity inserted or updated as an object, before its values are read.</summary>
        public Action<object, DataFilterModel> DataExecuting { get; set; }
        public Action<DiffLogModel> OnDiffLogEvent { get; set; }
    }

    public class EntityColumnInfo
    {
        public bool IsPrimarykey { get; set; }
        public PropertyInfo PropertyInfo { get; set; }
    }

    public class DataFilterModel
    {
        public DataFilterType OperationType { get; set; }
        public string PropertyName { get; set; }
        public object EntityValue { get; set; }
        public EntityColumnInfo EntityColumnInfo { get; set; }
        public void SetValue(object value) => EntityColumnInfo.PropertyInfo.SetValue(EntityValue, value);
    }

    public class DiffLogModel
    {
        public object BeforeData { get; set; }
        public object AfterData { get; set; }
        public string Sql { get; set; }
        public SugarParameter[] Parameters { get; set; }
        public object BusinessData { get; set; }
        public TimeSpan? Time { get; set; }
        public DiffType DiffType { get; set; }
    }
}
