// Stand-in for SqlSugar (served by no registry), written from the repo's callers: the attributes that
// map an entity class to a table and its properties to columns and child lists.
namespace SqlSugar
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SugarTableAttribute : Attribute
    {
        public SugarTableAttribute(string tableName) => TableName = tableName;
        public string TableName { get; }
        public string TableDescription { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SugarColumnAttribute : Attribute
    {
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public bool IsNullable { get; set; }
        public bool IsIgnore { get; set; }
        public int Length { get; set; }
        public string DefaultValue { get; set; }
        public string ColumnDescription { get; set; }
        /// <summary>Overrides the column type written by CodeFirst, e.g. "int".</summary>
        public string ColumnDataType { get; set; }
    }

    public enum NavigateType { OneToMany }

    /// <summary>A child list: the rows of the child table whose property <see cref="Name"/> holds this entity's key.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class NavigateAttribute : Attribute
    {
        public NavigateAttribute(NavigateType type, string name) { NavigateType = type; Name = name; }
        public NavigateType NavigateType { get; }
        public string Name { get; }
    }
}
