/*
 * Gives communication services a shared set of typed reads and writes that all reduce to the
 * byte-level Read and Write. This class implements those two only as failures, for subclasses to
 * override. Value sizes are converted to the length unit chosen by WordLength, and the protected
 * _byteTransform turns values into bytes and back. When WordLength is 0, plain numeric addresses
 * are tagged with their data area before they reach Read or Write.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;

namespace WellaVia.Cores
{
    /// <summary>
    /// 通讯服务的公共读写：类型化的读写都落到按字节的Read/Write上
    /// </summary>
    public abstract class CommReadWrite
    {
        /// <summary>
        /// Shared by every typed read and write of this instance, so its EndianType and string
        /// settings apply to all of them.
        /// </summary>
        protected ByteTransformBase _byteTransform = new ByteTransformBase();

        /// <summary>
        /// 长度单位：0表示16位字（Modbus寄存器），1表示字节（S7）
        /// </summary>
        public int WordLength { get; set; }

        public virtual PrirelinResult<byte[]> Read(string address, ushort length)
        {
            return new PrirelinResult<byte[]>(false, $"{GetType().Name}不支持按地址读取");
        }

        public virtual PrirelinResult Write(string address, byte[] value)
        {
            return new PrirelinResult(false, $"{GetType().Name}不支持按地址写入");
        }

        /// <summary>
        /// Modbus的纯数字地址加上数据区（功能码）；其它地址不变
        /// </summary>
        private string Area(string address, byte func)
        {
            // For example, reading coil "100" becomes "x=1;100". Addresses that are already
            // tagged, have a prefix such as "D100" or fall outside the ushort range fail the parse
            // and pass through unchanged, so a second call leaves a tagged address as it is.
            return WordLength == 0 && ushort.TryParse(address, out _) ? $"x={func};{address}" : address;
        }

        private PrirelinResult<T> ReadValue<T>(string address, int size, Func<byte[], T> convert)
        {
            // When WordLength is 0 the byte size becomes a register count, rounded up: 4 bytes
            // give 2, 1 byte gives 1 and 8 bytes give 4. A string of 5 characters asks for 3
            // registers. Otherwise the size is passed on as bytes.
            var result = Read(address, (ushort)(WordLength == 0 ? (size + 1) / 2 : size));
            if (!result.IsSuccess)
            {
                // Only the message is carried over; no content is converted on failure.
                return new PrirelinResult<T>(false, result.Message);
            }
            return PrirelinResult.CreateSuccessResult(convert(result.Content));
        }

        public PrirelinResult<object> Read(string address, DataType dataType)
        {
            PrirelinResult result;
            object value;
            switch (dataType)
            {
                case DataType.Output:
                case DataType.Input:
                    {
                        // Coils use function 1 and discrete inputs use 2. ReadBool applies Area
                        // again, which leaves the already tagged address unchanged.
                        var res = ReadBool(Area(address, (byte)(dataType == DataType.Output ? 1 : 2)));
                        result = res;
                        value = res.Content;
                        break;
                    }
                default:
                    {
                        // Every non-bit type is read as one 16-bit register, with function 3 for
                        // holding registers and 4 for anything else.
                        var res = ReadInt16(Area(address, (byte)(dataType == DataType.Holding ? 3 : 4)));
                        result = res;
                        value = res.Content;
                        break;
                    }
            }
            // Boxes the value on success so that both branches share one return type.
            return result.IsSuccess ? PrirelinResult.CreateSuccessResult(value) : new PrirelinResult<object>(false, result.Message);
        }

        /// <summary>
        /// 读取bool，Modbus的纯数字地址读线圈
        /// </summary>
        public virtual PrirelinResult<bool> ReadBool(string address) => ReadValue(Area(address, 1), 1, _byteTransform.ToBoolean);

        public virtual PrirelinResult<short> ReadInt16(string address) => ReadValue(address, 2, _byteTransform.ToInt16);

        public virtual PrirelinResult<int> ReadInt32(string address) => ReadValue(address, 4, _byteTransform.ToInt32);

        public virtual PrirelinResult<float> ReadFloat(string address) => ReadValue(address, 4, _byteTransform.ToSingle);

        public virtual PrirelinResult<double> ReadDouble(string address) => ReadValue(address, 8, _byteTransform.ToDouble);

        public virtual PrirelinResult<string> ReadString(string address, ushort length) => ReadValue(address, length, _byteTransform.ToString);

        /// <summary>
        /// 写入bool，Modbus的纯数字地址写线圈
        /// </summary>
        public virtual PrirelinResult Write(string address, bool value) => Write(Area(address, 5), _byteTransform.GetBytes(value));

        /// <summary>
        /// Byte order for these writes comes from _byteTransform, the same as for the typed reads,
        /// so a written value reads back unchanged.
        /// </summary>
        public virtual PrirelinResult Write(string address, short value) => Write(address, _byteTransform.GetBytes(value));

        public virtual PrirelinResult Write(string address, ushort value) => Write(address, _byteTransform.GetBytes(value));

        public virtual PrirelinResult Write(string address, int value) => Write(address, _byteTransform.GetBytes(value));

        public virtual PrirelinResult Write(string address, float value) => Write(address, _byteTransform.GetBytes(value));

        public virtual PrirelinResult Write(string address, double value) => Write(address, _byteTransform.GetBytes(value));

        public virtual PrirelinResult Write(string address, string value) => Write(address, _byteTransform.GetBytes(value));

        public virtual Task<PrirelinResult> SendMsgAsync(string msg, int timeout = 1500)
        {
            // Returns an already completed task holding a failed result, so callers can await it
            // on services that do not support raw messages.
            return Task.FromResult(new PrirelinResult(false, $"{GetType().Name}不支持发送报文"));
        }

        public virtual Task<PrirelinResult<string>> ReceiveMsgAsync(int timeout = 2000, int bytesLen = 1024, CancellationToken cancellationToken = default)
        {
            return Task.FromResult(new PrirelinResult<string>(false, $"{GetType().Name}不支持接收报文"));
        }
    }
}
