namespace Application.Share.Services
{
    /// <summary>
    /// 队列分档中一个档位的队列数量（Layer）与是否已满
    /// </summary>
    public class QueueInfo
    {
        public int TrayNo { get; set; }

        public int Layer { get; set; }

        public bool IsFull { get; set; }
    }
}
