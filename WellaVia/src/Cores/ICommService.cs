/*
 * Defines the device contract that callers use. A service connects with options, reads and writes
 * raw bytes or typed values by address, and sends or receives raw text messages, reporting each
 * outcome through result objects. The three empty interfaces at the end add no members; they only
 * tell services apart by protocol, so code can depend on one protocol without naming a class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;

namespace WellaVia.Cores
{
    /// <summary>
    /// 通讯服务：连接设备，按地址读写数据
    /// </summary>
    public interface ICommService : IDisposable
    {
        bool IsConnected { get; }

        PrirelinResult Connect(ConnectionOptions connectionOptions);

        void Disconnect();

        /// <summary>
        /// 读取原始字节，长度单位：Modbus为寄存器（线圈），S7为字节
        /// </summary>
        PrirelinResult<byte[]> Read(string address, ushort length);

        /// <summary>
        /// 按数据区读取：线圈/离散输入得到bool，寄存器得到short
        /// </summary>
        PrirelinResult<object> Read(string address, DataType dataType);

        PrirelinResult<bool> ReadBool(string address);

        PrirelinResult<short> ReadInt16(string address);

        PrirelinResult<int> ReadInt32(string address);

        PrirelinResult<float> ReadFloat(string address);

        PrirelinResult<double> ReadDouble(string address);

        /// <summary>
        /// 读取字符串，length为字符数
        /// </summary>
        PrirelinResult<string> ReadString(string address, ushort length);

        PrirelinResult Write(string address, byte[] value);

        PrirelinResult Write(string address, bool value);

        PrirelinResult Write(string address, short value);

        PrirelinResult Write(string address, ushort value);

        PrirelinResult Write(string address, int value);

        PrirelinResult Write(string address, float value);

        PrirelinResult Write(string address, double value);

        PrirelinResult Write(string address, string value);

        Task<PrirelinResult> SendMsgAsync(string msg, int timeout = 1500);

        Task<PrirelinResult<string>> ReceiveMsgAsync(int timeout = 2000, int bytesLen = 1024, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// Adds no members; a service that implements it is identified as the Modbus TCP kind by its
    /// type alone.
    /// </summary>
    public interface IModbusTcpCommService : ICommService
    {
    }

    public interface IS7CommService : ICommService
    {
    }

    public interface ITcpCommService : ICommService
    {
    }
}
