namespace Application.Share.Models
{
    /// <summary>
    /// 一个档位的数量：分档机内 ActCount，流水线上 FlowLineCount，设定 MaxCount
    /// </summary>
    public class TrayInfo
    {
        public int TrayNo { get; set; }

        public int ActCount { get; set; }

        public int MaxCount { get; set; }

        public int FlowLineCount { get; set; }

        /// <summary>
        /// 分档机与流水线上的总数
        /// </summary>
        public int SumCount => ActCount + FlowLineCount;

        /// <summary>
        /// 总数达到设定数量（设定为 0 的档位视为满）
        /// </summary>
        public bool Full => MaxCount <= SumCount;
    }
}
