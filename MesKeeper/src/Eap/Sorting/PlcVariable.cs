using Apewer;

namespace MesKeeper.Eap.Sorting
{
    /// <summary>
    /// EAP 的虚拟地址。
    /// </summary>
    public class PlcVariable
    {
        /// <summary>
        /// 别名。
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// PLC 协议。
        /// </summary>
        public string PlcProtocol { get; set; }

        /// <summary>
        /// PLC IP 地址。
        /// </summary>
        public string PlcIP { get; set; }

        /// <summary>
        /// PLC 端口号。
        /// </summary>
        public int PlcPort { get; set; }

        /// <summary>
        /// PLC 名称。
        /// </summary>
        public string PlcName { get; set; }

        /// <summary>
        /// 地址。
        /// </summary>
        public string Address { get; set; }

        /// <summary>
        /// 值类型。
        /// </summary>
        public string ValueType { get; set; }

        /// <summary>
        /// 值字节顺序。
        /// </summary>
        public string ValueEndian { get; set; }

        /// <summary>
        /// 值字节长度。
        /// </summary>
        public int ValueLength { get; set; }
    }
}
