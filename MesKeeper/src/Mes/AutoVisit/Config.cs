namespace MesKeeper.Mes.AutoVisit
{
    public class ConfigFile
    {
        /// <summary>
        /// 是否启用自动请求。
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// 传递给 MES API 的 API 地址。
        /// </summary>
        public string MesApi { get; set; }

        /// <summary>
        /// 扫码枪配置。
        /// </summary>
        public Scanner[] Scanners { get; set; }
    }

    /// <summary>
    /// 定义 TCP 扫码枪的连接地址和端口号，以及工位的标识代码。
    /// </summary>
    public sealed class Scanner
    {
        /// <summary>
        /// 别名。
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// IP 地址。
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// 端口号。
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// 工位代码。
        /// </summary>
        public string WksId { get; set; }

        /// <summary>
        /// HTTP 请求地址。
        /// </summary>
        public string[] Webhooks { get; set; }
    }
}
