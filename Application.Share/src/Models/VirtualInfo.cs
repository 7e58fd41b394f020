namespace Application.Share.Models
{
    /// <summary>
    /// 流水线一个位置上的虚拟号及其档位、层号
    /// </summary>
    public class VirtualInfo
    {
        public string? Name { get; set; }

        public int VirtualId { get; set; }

        public int TrayNo { get; set; }

        public int Layer { get; set; }
    }
}
