namespace Application.Share.Prisms
{
    /// <summary>
    /// 流水线虚拟号位置的可选名称
    /// </summary>
    public static class VirRecordNames
    {
        public static IEnumerable<string> Names { get; } = Enumerable.Range(1, 20).Select(i => $"位置{i}").ToList();
    }
}
