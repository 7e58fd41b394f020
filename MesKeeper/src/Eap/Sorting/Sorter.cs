using Apewer;
using PlcComm;

namespace MesKeeper.Eap.Sorting
{
    /// <summary>
    /// Settings for the virtual bin controller: its connection details and the bin table.
    /// </summary>
    public sealed class Sorter
    {
        /// <summary>
        /// 启用虚拟档位服务。
        /// </summary>
        public int Enabled { get; set; }

        /// <summary>
        /// 虚拟档位 PLC 传输协议。
        /// </summary>
        public string PlcProtocol { get; set; }

        /// <summary>
        /// 虚拟档位 PLC 地址。
        /// </summary>
        public string PlcIP { get; set; }

        /// <summary>
        /// 虚拟档位 PLC 端口。
        /// </summary>
        public int PlcPort { get; set; }

        /// <summary>
        /// 虚拟档位 PLC 名称。
        /// </summary> 
        public string PlcName { get; set; }

        /// <summary>
        /// 档位信息。
        /// </summary>
        public Position[] Positions { get; set; }
    }
}
