/*
 * Holds the settings for reaching a device: its address and port, two timeouts, the Modbus station
 * and function codes, the byte order, string and address handling, and the PLC model, rack, slot
 * and block options. It is plain data with defaults only for the station (1) and both timeouts
 * (1000).
 */
using WellaVia.Utilities.ComTypes;

namespace WellaVia.Cores
{
    /// <summary>
    /// 连接参数
    /// </summary>
    public class ConnectionOptions
    {
        public string Ip { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Modbus站号
        /// </summary>
        public byte SlaveId { get; set; } = 1;

        /// <summary>
        /// Defaults to 1000, as ReadTimeout does; no range is checked here, so 0 or a negative
        /// value passes through unchanged.
        /// </summary>
        public int ConnectTimeout { get; set; } = 1000;

        public int ReadTimeout { get; set; } = 1000;

        /// <summary>
        /// 强制使用的Modbus读功能码，0表示按地址决定
        /// </summary>
        public int ModbusReadFunc { get; set; }

        /// <summary>
        /// 强制使用的Modbus写功能码，0表示按地址决定
        /// </summary>
        public int ModbusWriteFunc { get; set; }

        public EndianType EndianType { get; set; }

        /// <summary>
        /// 字符串是否在每个字内交换字节
        /// </summary>
        public bool StringReverse { get; set; }

        /// <summary>
        /// 首地址：地址减去它得到报文中的地址
        /// </summary>
        public short FirstAddress { get; set; }

        /// <summary>
        /// PLC型号名称，S7为SiemensPlcType的名称
        /// </summary>
        public string PlcName { get; set; }

        public int Rack { get; set; }

        public int Slot { get; set; }

        /// <summary>
        /// S7-1200/1500的优化块
        /// </summary>
        public bool IsOptimized { get; set; }
    }
}
