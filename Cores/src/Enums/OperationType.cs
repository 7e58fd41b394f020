namespace Cores.Enums
{
    /// <summary>
    /// 编辑对话框的操作类型；Insert 与 Add、Update 与 Edit 为同一操作的两个名称。
    /// </summary>
    public enum OperationType
    {
        Add = 0,
        Edit = 1,
        Copy = 2,
        Insert = Add,
        Update = Edit
    }
}
