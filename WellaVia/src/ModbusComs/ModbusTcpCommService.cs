/*
 * Offers a PLC read/write service over a ModbusTcp instance that Connect creates or keeps, copying
 * byte order, string reversal and first address from the options into both that instance and the
 * inherited _byteTransform. Raw byte reads and writes go to the instance with the function codes
 * configured in Options. Addresses with a bit index are handled by reading the whole 16-bit
 * register, then extracting one bit or replacing it and writing the register back. Dispose
 * disconnects the instance once.
 */
using WellaVia.Cores;
using WellaVia.ModbusComs.ModbusUtil;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;
using System;

namespace WellaVia.ModbusComs
{
    /// <summary>
    /// 基于ModbusTcp的手动数据交互的服务
    /// </summary>
    [ProtocolType(ProtocolType.ModbusTcp)]
    public class ModbusTcpCommService : CommReadWrite, IModbusTcpCommService
    {
        private bool _disposed;
        public ConnectionOptions Options { get; private set; }
        /// <summary>
        /// PLC协议实例
        /// </summary>
        public ModbusTcp Plc { get; private set; }
        /// <summary>
        /// 连接状态，是否连接成功
        /// </summary>
        public bool IsConnected => Plc != null && Plc.IsConnected;

        /// <summary>
        /// 实例化ModbusTcp服务
        /// </summary>
        public ModbusTcpCommService()
        {
            _byteTransform = new ModbusByteTransformBase();
        }
        /// <summary>
        /// 连接PLC
        /// </summary>
        /// <param name="connectionOptions"></param>
        /// <returns></returns>
        public PrirelinResult Connect(ConnectionOptions connectionOptions)
        {
            Options = connectionOptions;
            if (IsConnected && Plc.Options.Ip == connectionOptions.Ip && Plc.Options.Port == connectionOptions.Port && Plc.Options.SlaveId == connectionOptions.SlaveId)
            {
                // On an existing connection to the same device only the byte order, string reversal
                // and first address are refreshed; another IP, port or slave id connects anew.
                _byteTransform.IsStringReverseByteWord = connectionOptions.StringReverse;
                _byteTransform.EndianType = connectionOptions.EndianType;
                if (Plc != null)
                {
                    Plc.EndianType = connectionOptions.EndianType;
                    Plc.FirstAddress = connectionOptions.FirstAddress;
                }
                return new PrirelinResult { IsSuccess = true, Message = $"ModbusTcp【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接" };
            }
            // The old instance is disconnected before being replaced, and the new one gets the
            // transform settings before it connects, so they apply whatever the connect result.
            Plc?.Disconnect();
            Plc = new ModbusTcp();
            Plc.EndianType = connectionOptions.EndianType;
            Plc.FirstAddress = connectionOptions.FirstAddress;
            _byteTransform.IsStringReverseByteWord = connectionOptions.StringReverse;
            _byteTransform.EndianType = connectionOptions.EndianType;
            WordLength = 0;
            return Plc.Connect(connectionOptions);
        }

        /// <summary>
        /// 基础读取方法，使用指定的功能码强行读取寄存器
        /// 需转换
        /// </summary>
        /// <param name="address">起始地址</param>
        /// <param name="length">读取长度</param>
        /// <returns></returns>
        public override PrirelinResult<byte[]> Read(string address, ushort length)
        {
            PrirelinResult<byte[]> resultOperate = new PrirelinResult<byte[]>();
            if (Plc == null)
            {
                resultOperate.IsSuccess = false;
                resultOperate.Message = "PLC实例为空";
                return resultOperate;
            }
            // Options.ModbusReadFunc is handed on as the forced code; ModbusTcp.Read honours it
            // only between 1 and 255, otherwise the address's own code is used. On success only
            // the raw DataBytes are returned.
            var result = Plc.Read(address, length, Options.ModbusReadFunc);
            if (result.IsSuccess)
            {
                resultOperate.Content = result.DataBytes.ToArray();
            }
            else
            {
                resultOperate.IsSuccess = false;
                resultOperate.Message = result.Message;
            }
            return resultOperate;
        }

        /// <summary>
        /// 读取单个Int16的数据
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public override PrirelinResult<short> ReadInt16(string address)
        {
            if (Plc == null)
            {
                return new PrirelinResult<short>(false, "PLC 实例为空");
            }
            // TryParseBitIndex splits a bit-indexed address into register address and bit number;
            // a plain address falls through to the whole-register read at the end.
            if (ModbusExtensions.TryParseBitIndex(address, out var origAddress, out var bitIndex))
            {
                address = origAddress.ToString();
                PrirelinResult<short> prirelinResult = base.ReadInt16(origAddress.ToString());
                if (!prirelinResult.IsSuccess)
                {
                    return prirelinResult;
                }
                // Shifting left by 31 - bitIndex moves the wanted bit to bit 31, and the unsigned
                // shift right by 31 leaves only that bit, so the result is 0 or 1: register 0x0024
                // gives 1 for bit 2 and 0 for bit 3.
                short value = (short)((uint)(prirelinResult.Content << (31 - bitIndex)) >> 31);
                return new PrirelinResult<short>
                {
                    IsSuccess = true,
                    Content = value
                };
            }
            return base.ReadInt16(address);
        }

        /// <summary>
        /// 读取单个bool的数据
        /// </summary>
        /// <param name="address"></param>
        /// <returns></returns>
        public override PrirelinResult<bool> ReadBool(string address)
        {
            if (Plc == null)
            {
                return new PrirelinResult<bool>(false, "PLC 实例为空");
            }
            if (ModbusExtensions.TryParseBitIndex(address, out var origAddress, out var bitIndex))
            {
                address = origAddress.ToString();
                PrirelinResult<short> prirelinResult = base.ReadInt16(address);
                if (!prirelinResult.IsSuccess)
                {
                    return new PrirelinResult<bool>(false, prirelinResult.Message);
                }
                // Same extraction as ReadInt16; a bit of 1 becomes true.
                bool value = ((uint)(prirelinResult.Content << (31 - bitIndex)) >> 31) == 1;
                return new PrirelinResult<bool>
                {
                    IsSuccess = true,
                    Content = value
                };
            }
            return base.ReadBool(address);
        }

        /// <summary>
        /// 基础写入方法，使用指定的功能码强行将字节数组写入寄存器
        /// 需转换
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        public override PrirelinResult Write(string address, byte[] value)
        {
            if (Plc == null)
            {
                return new PrirelinResult(false, "PLC 实例为空");
            }
            // Options.ModbusWriteFunc is passed as the forced code, with the same 1 to 255 rule as
            // reads.
            return Plc.Write(address, value, Options.ModbusWriteFunc);
        }
        /// <summary>
        /// 写入单个Int16的数据，若指定的位为0或1,比如address=12.15,则按D120.15理解，勿与三菱PLC混淆，否则按D12（十六进制）理解
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        public override PrirelinResult Write(string address, short value)
        {
            if (Plc == null)
            {
                return new PrirelinResult<short>(false, "PLC 实例为空");
            }
            // Only a bit-indexed address with value 0 or 1 takes the read-modify-write path; any
            // other value goes to the base write with the address text unchanged.
            if (ModbusExtensions.TryParseBitIndex(address, out var origAddress, out var bitIndex) && (value == 0 || value == 1))
            {
                address = origAddress.ToString();
                // The configured read code is saved because the read below may switch it for a
                // moment.
                int bakFunc = Options.ModbusReadFunc;
                try
                {
                    // With write code 0x10 and read code 0x04, the read-back switches to 0x03 so
                    // the untouched bits come from the register about to be written.
                    if ((Options.ModbusWriteFunc == 0x10) && (Options.ModbusReadFunc == 0x04))
                    {
                        Options.ModbusReadFunc = 0x03;
                    }

                    PrirelinResult<short> prirelinResult = base.ReadInt16(address);
                    if (!prirelinResult.IsSuccess)
                    {
                        return prirelinResult;
                    }

                    // bit ends up holding value at position bitIndex, e.g. value 1 at index 2
                    // gives 0x4.
                    uint bit = (uint)value;
                    if (bitIndex > 0)
                    {
                        bit <<= bitIndex;//bit左移bitIndex
                    }
                    int registerValue = prirelinResult.Content;
                    // Keeps bits above bitIndex, keeps bits below it through lowBits, then ORs in
                    // the new bit; setting bit 2 in 0x00F0 gives 0x00F4.
                    uint highBits = (uint)((registerValue >> (bitIndex + 1)) << (bitIndex + 1));
                    // bitIndex 0 is special-cased because C# masks an int shift count to its low
                    // five bits, so a shift by 32 would act as a shift by 0 and keep every bit
                    // instead of none.
                    uint lowBits = bitIndex > 0 ? (uint)(registerValue << (32 - bitIndex)) >> (32 - bitIndex) : 0;
                    short newValue = (short)(highBits | lowBits | bit);
                    return base.Write(address, newValue);
                }
                finally
                {
                    // Restoring only under 0x10 is enough because the read code is switched only
                    // when the write code is 0x10; the finally block also restores it when the
                    // read fails.
                    if (Options.ModbusWriteFunc == 0x10)
                    {
                        Options.ModbusReadFunc = bakFunc;
                    }
                }
            }
            return base.Write(address, value);
        }

        /// <summary>
        /// 写入单个bool的数据
        /// </summary>
        /// <param name="address"></param>
        /// <param name="value"></param>
        public override PrirelinResult Write(string address, bool value)
        {
            if (Plc == null)
            {
                return new PrirelinResult<short>(false, "PLC 实例为空");
            }
            // Unlike the short overload, either bool value takes the read-modify-write path when
            // the address has a bit index.
            if (ModbusExtensions.TryParseBitIndex(address, out var origAddress, out var bitIndex))
            {
                address = origAddress.ToString();
                int bakFunc = Options.ModbusReadFunc;
                // As in the short overload, with write code 0x10 and read code 0x04 the register is
                // read back with 0x03, so the other bits come from the holding register written.
                if ((Options.ModbusWriteFunc == 0x10) && (Options.ModbusReadFunc == 0x04))
                {
                    Options.ModbusReadFunc = 0x03;
                }
                PrirelinResult<short> prirelinResult = base.ReadInt16(address);
                // Restored right after the read and before its result is checked, so a failed read
                // also leaves the configured code intact.
                Options.ModbusReadFunc = bakFunc;
                if (!prirelinResult.IsSuccess)
                {
                    return prirelinResult;
                }
                uint bit = (uint)(value ? 1 : 0);
                if (bitIndex > 0)
                {
                    bit <<= bitIndex;//bit左移bitIndex
                }
                int registerValue = prirelinResult.Content;
                // Clearing and setting work as in the short overload: register 0x0005 with bit 0
                // set to false gives highBits 0x0004, lowBits 0 and a result of 0x0004.
                uint highBits = (uint)((registerValue >> (bitIndex + 1)) << (bitIndex + 1));
                uint lowBits = bitIndex > 0 ? (uint)(registerValue << (32 - bitIndex)) >> (32 - bitIndex) : 0;
                short newValue = (short)(highBits | lowBits | bit);
                return base.Write(address, newValue);
            }
            return base.Write(address, value);
        }

        /// <summary>
        /// 断开PLC
        /// </summary>
        public void Disconnect()
        {
            Plc?.Disconnect();
        }

        //释放资源
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls disconnect only once; with disposing false
            // nothing is released, but the flag is still set.
            if (!_disposed)
            {
                if (disposing)
                {
                    Disconnect();
                }
                _disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
