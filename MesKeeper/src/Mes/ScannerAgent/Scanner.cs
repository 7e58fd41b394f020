using System.Windows.Forms;
using Apewer;

namespace MesKeeper.Mes.ScannerAgent
{
    /// <summary>
    /// 定义 TCP 扫码枪的连接地址和端口号，以及获取到扫码信息回传的地址列表。
    /// </summary>
    public sealed class Scanner
    {
        /// <summary>
        /// Enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Alias.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// IP address.
        /// </summary>
        public string IP { get; set; }

        /// <summary>
        /// Port number.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Command to agent scanner.
        /// </summary>
        public string Command { get; set; }

        /// <summary>
        /// HTTP webhook.
        /// </summary>
        public string[] Webhook { get; set; }
    }
}
