namespace Application.Share.Events
{
    /// <summary>
    /// 日志内容：Level 为 NLog 级别名（"Info"、"Error"），Logger 为条码，Callsite 为调用位置
    /// </summary>
    public class LogModel
    {
        public DateTime? LoggedTime { get; set; }

        public string? Message { get; set; }

        public string? Level { get; set; }

        public string? Logger { get; set; }

        public string? Callsite { get; set; }
    }
}
