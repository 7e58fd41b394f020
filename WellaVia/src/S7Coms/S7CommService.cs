/*
 * Adapts the S7Plc client to the CommReadWrite read and write interface. Connect picks a byte
 * order and a rack and slot from the PLC model named in the options, then creates a new S7Plc and
 * connects it. Read and Write forward to that S7Plc, so Connect must run first. Dispose
 * disconnects on the first call only, guarded by _disposed.
 */
using WellaVia.Cores;
using WellaVia.S7Coms.S7Utils;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Exceptions;
using WellaVia.Utilities.Results;
using System;
using System.Linq;

namespace WellaVia.S7Coms
{
    /// <summary>
    /// 基于S7协议的通信的读写服务类
    /// </summary>
    [ProtocolType(ProtocolType.S7)]
    public partial class S7CommService : CommReadWrite, IS7CommService
    {

        private bool _disposed;
        /// <summary>
        /// Refers to the caller's own options object; Connect writes rack and slot into it for some
        /// models, and the caller sees those changes.
        /// </summary>
        public ConnectionOptions Options { get;private set; }
        public S7Plc S7Plc { get;private set; }

        /// <summary>
        /// 当前是否在线
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return S7Plc != null && S7Plc.IsConnected;

            }
        }
       
        /// <summary>
        /// 构造函数
        /// </summary>

        public S7CommService()
        {
            // 初始化字节转换
            _byteTransform = new S7ByteTransformBase();
        }

        /// <summary>
        /// Only the first call disconnects; _disposed turns every later call into a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Disconnect();
                }

                _disposed = true;
            }
        }


        /// <summary>
        /// 重写IDisposable接口的Dispose方法
        /// </summary>
        public void Dispose()
        {
            // 调用虚拟Dispose方法
            Dispose(true);
            // 禁止垃圾回收器调用析构函数，因为我们手动清理了资源
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="connectionOptions">连接参数</param>
        /// <returns>连接结果</returns>
        public PrirelinResult Connect(ConnectionOptions connectionOptions)
        {
            this.Options = connectionOptions;
            // A PLC that is already online is kept as it is: the new options are stored, but the
            // model switch below and the reconnect are skipped.
            if (this.IsConnected)
            {
                return new PrirelinResult() { IsSuccess = true, Message = $"S7【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接" };

            }

            // A PlcName that is not a SiemensPlcType name (or none) takes the default case.
            switch (Enum.TryParse(connectionOptions.PlcName, out SiemensPlcType plcType) ? plcType : (SiemensPlcType?)null)
            {
                // S7200 only sets the byte order; rack and slot stay as given in the options.
                case SiemensPlcType.S7200:
                    {
                        _byteTransform.EndianType = EndianType.ABCD;
                        break;
                    }
                case SiemensPlcType.S7200Smart:
                    {
                        _byteTransform.EndianType = EndianType.ABCD;
                        Options.Rack = 0;
                        Options.Slot = 1;
                        break;
                    }
                // S7300 keeps the byte transform's current order and only sets rack 0, slot 2.
                case SiemensPlcType.S7300:
                    {
                        Options.Rack = 0;
                        Options.Slot = 2;
                        break;
                    }
                case SiemensPlcType.S71200:
                    {
                        Options.Rack = 0;
                        Options.Slot = 0;
                        // IsOptimized selects ABCD_DCBA, otherwise ABCD; S71500 below follows the
                        // same rule.
                        _byteTransform.EndianType = Options.IsOptimized ? EndianType.ABCD_DCBA : EndianType.ABCD;
                        break;
                    }
                case SiemensPlcType.S71500:
                    {
                        Options.Rack = 0;
                        Options.Slot = 0;
                        _byteTransform.EndianType = Options.IsOptimized ? EndianType.ABCD_DCBA : EndianType.ABCD;
                        break;
                    }
                default:
                    {
                        // A model not listed above keeps both the byte order and the rack and slot
                        // from the options.
                        break;
                    }

            }


            // Every Connect that gets past the online check creates a new S7Plc.
            this.S7Plc = new S7Plc();
            // S7和西门子用的，若是其他PLC,可以在服务层进行扩展
            this.WordLength = 1;
            return S7Plc.Connect(Options);

        }
        public void Disconnect()
        {
            this.S7Plc?.Disconnect();
        }
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="length">读取的字节数</param>
        /// <returns>读取结果</returns>
        public override PrirelinResult<byte[]> Read(string address, ushort length)
        {

            // 以字节来读取，将DBD,DBW,DBR地址转换为DBB
            address = address.Trim().Replace("DBD", "DBB").Replace("DBW", "DBB").Replace("DBR", "DBB");
            // Example: "DB1.DBW10" becomes "DB1.DBB10", and length then counts bytes starting at
            // byte 10.
            var res = S7Plc.Read<byte>(address, length);
            PrirelinResult<byte[]> result = new PrirelinResult<byte[]>();
            if (res.IsSuccess)
            {
                // Only the failure branch sets IsSuccess; success keeps the result's default.
                result.Content = res.Datas.ToArray();
            }
            else
            {
                result.IsSuccess = false;
                result.Message = res.Message;
            }
            return result;
        }

        /// <summary>
        /// 写入数据
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="value">数据</param>
        /// <returns>PrirelinResult</returns>
        public override PrirelinResult Write(string address, byte[] value)
        {
            // Unlike Read, Write passes the address through without rewriting it.
            return S7Plc.Write(address, value);
           
        }
    }
}
