using Apewer;
using Apewer.Source;

namespace MesKeeper.Eap.Sorting
{
    /// <summary>
    /// The count and capacity of one grade bin, together with the PLC addresses they are read from.
    /// </summary>
    public sealed class Position
    {
        /// <summary>
        /// 分档编码。
        /// </summary>
        public int Code { get; set; }

        /// <summary>
        /// 本次累计。
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// 最大容量。
        /// </summary>
        public int Capacity { get; set; }

        /// <summary>
        /// 累计数量地址。
        /// </summary>
        public string CountAddress { get; set; }

        /// <summary>
        /// 最大容量地址。
        /// </summary>
        public string CapacityAddress { get; set; }
    }
}
