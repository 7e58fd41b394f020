namespace Application.Share.Attributes
{
    /// <summary>
    /// 侧边菜单项：IsParent 的类为一组（Header），其余的类按 Title 归入同名的组，打开 TargetView（完整类型名）
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class MenuItemAttribute : Attribute
    {
        public bool IsParent { get; set; }

        public string? Title { get; set; }

        public string? Header { get; set; }

        public string? IconCode { get; set; }

        public string? TargetView { get; set; }

        public bool IsClosable { get; set; } = true;

        public bool IsProject { get; set; }
    }
}
