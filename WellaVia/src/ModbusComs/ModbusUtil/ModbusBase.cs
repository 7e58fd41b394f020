/*
 * Holds the protocol logic shared by Modbus transports: address parsing, building request PDUs
 * that start with the unit number, packing coil bits and converting register values. Subclasses
 * supply only the abstract Read and Write, which send a PDU over their transport and return the
 * result. The methods here build those requests and interpret what comes back. EndianType and
 * FirstAddress configure conversion and addressing for every call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using WellaVia.Cores;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Exceptions;
using WellaVia.Utilities.Results;

namespace WellaVia.ModbusComs.ModbusUtil
{
    /// <summary>
    /// Modbus协议的公共部分：地址解析、PDU组帧、读写寄存器和线圈
    /// </summary>
    public abstract class ModbusBase
    {
        /// <summary>
        /// 汇川PLC的软元件：前缀 → (数据区, 起始地址, 编号进制)
        /// </summary>
        private static readonly Dictionary<string, Tuple<byte, int, int>> _elements = new Dictionary<string, Tuple<byte, int, int>>(StringComparer.OrdinalIgnoreCase)
        {
            { "M", Tuple.Create((byte)1, 0x0000, 10) },
            { "SM", Tuple.Create((byte)1, 0x2400, 10) },
            { "Y", Tuple.Create((byte)1, 0xFC00, 8) },
            { "X", Tuple.Create((byte)2, 0xF800, 8) },
            { "D", Tuple.Create((byte)3, 0x0000, 10) },
            { "SD", Tuple.Create((byte)3, 0x2400, 10) },
            { "R", Tuple.Create((byte)3, 0x3000, 10) },
        };

        protected ICommUnit _commUnit;

        /// <summary>
        /// 32/64位数据的字节顺序
        /// </summary>
        public EndianType EndianType { get; set; }

        /// <summary>
        /// 首地址：纯数字地址减去它得到报文中的地址
        /// </summary>
        public short FirstAddress { get; set; }

        /// <summary>
        /// 解析地址，得到数据区（功能码）和起始地址。支持：
        /// "100"（保持寄存器）、"x=功能码;100"、汇川软元件"D100"、"M10"、"X17"、"Y7"、"R0"、"SM0"、"SD0"
        /// </summary>
        protected bool AnalysisAddress(string address, out byte areaFunc, out ushort startAddr)
        {
            // Plain numbers default to holding registers (3). When the method returns false, the
            // out values carry no meaning.
            areaFunc = 3;
            startAddr = 0;
            string text = address?.Trim() ?? string.Empty;
            if (text.StartsWith("x=", StringComparison.OrdinalIgnoreCase))
            {
                int split = text.IndexOf(';');
                // The function code must be a decimal byte between "x=" and ";", so "x=;100" and
                // "x=3 100" both fail.
                if (split < 0 || !byte.TryParse(text.Substring(2, split - 2), out areaFunc))
                {
                    return false;
                }
                text = text.Substring(split + 1).Trim();
            }
            // The leading letters form the device prefix, so "SD10" splits into "SD" and "10", and
            // a plain number gives an empty prefix.
            string prefix = new string(text.TakeWhile(char.IsLetter).ToArray());
            int number;
            if (prefix.Length == 0)
            {
                if (!int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out number))
                {
                    return false;
                }
                // FirstAddress applies only to plain numbers, including those after "x=..;". For
                // example, FirstAddress 1 turns "100" into 99, and turns "0" into -1, which then
                // fails as negative.
                number -= FirstAddress;
            }
            else
            {
                // Unknown prefixes, and a prefix with no number after it such as "D", are
                // rejected.
                if (!_elements.TryGetValue(prefix, out var element) || text.Length == prefix.Length)
                {
                    return false;
                }
                try
                {
                    // The number is parsed in the element's radix and added to its base. "D100"
                    // gives 100, and "Y17" is octal 15, so it gives 0xFC00 + 15 = 0xFC0F. "X18"
                    // fails because 8 is not an octal digit.
                    number = element.Item2 + Convert.ToInt32(text.Substring(prefix.Length), element.Item3);
                }
                catch (FormatException)
                {
                    return false;
                }
                // The element's data area overrides any "x=" code, so "x=3;M10" reads coils (1).
                areaFunc = element.Item1;
            }
            // Rejects results outside the 16-bit address space; for example, "R53248" gives 0x3000
            // + 53248 = 65536 and fails.
            if (number < 0 || number > ushort.MaxValue)
            {
                return false;
            }
            startAddr = (ushort)number;
            return true;
        }

        /// <summary>
        /// 读请求的PDU（含站号）：站号、功能码、起始地址、数量
        /// </summary>
        protected List<byte> CreateReadPDU(byte slaveNum, byte funcCode, ushort startAddr, ushort count)
        {
            // Address and count are big-endian: start 0x1234 with count 10 gives the slave, the
            // function, then 12 34 00 0A.
            return new List<byte> { slaveNum, funcCode, (byte)(startAddr >> 8), (byte)startAddr, (byte)(count >> 8), (byte)count };
        }

        /// <summary>
        /// 读线圈/离散输入，每个线圈一个字节（0或1）
        /// </summary>
        protected PrirelinResult<byte> ReadCoilsBytes(byte slaveNum, byte funcCode, ushort startAddr, ushort count)
        {
            // The expected response length is 9 bytes plus one byte per 8 coils, rounded up, so 10
            // coils give 9 + 2 = 11.
            var read = Read(slaveNum, funcCode, startAddr, count, (ushort)(9 + (count + 7) / 8));
            if (!read.IsSuccess)
            {
                return PrirelinResult.CreateFailedResult<byte>(read.Message);
            }
            var result = new PrirelinResult<byte>();
            for (int i = 0; i < count && i / 8 < read.Content.Count; i++)
            {
                // Bits are unpacked low bit first, with coil i in bit i % 8 of byte i / 8. For 10
                // coils with data 05 02, coils 0, 2 and 9 are 1. The loop also stops early if the
                // reply holds fewer bytes than the count needs.
                result.Datas.Add((byte)((read.Content[i / 8] >> (i % 8)) & 0x01));
            }
            // DataBytes gets the same one-byte-per-coil values, not the packed reply bytes.
            result.DataBytes.AddRange(result.Datas);
            return result;
        }

        /// <summary>
        /// 读寄存器，count为寄存器数量
        /// </summary>
        protected PrirelinResult<T> ReadRegisters<T>(byte slaveNum, string address, ushort count, byte funcCode)
        {
            // Only the start address is used; the data area parsed from the address is ignored and
            // funcCode decides it instead.
            if (!AnalysisAddress(address, out _, out ushort startAddr))
            {
                return PrirelinResult.CreateFailedResult<T>("地址错误:" + address);
            }
            // Each register adds 2 bytes to the expected length, so 2 registers give 13.
            var read = Read(slaveNum, funcCode, startAddr, count, (ushort)(9 + count * 2));
            if (!read.IsSuccess)
            {
                return PrirelinResult.CreateFailedResult<T>(read.Message);
            }
            var result = new PrirelinResult<T>();
            result.DataBytes.AddRange(read.Content);
            // AddRange enumerates the converted values at once, so an unsupported T throws from
            // this call.
            result.Datas.AddRange(ReadValuesByBytes<T>(read.Content));
            return result;
        }

        /// <summary>
        /// 写线圈：一个用05，多个用0F
        /// </summary>
        protected PrirelinResult<bool> WriteCoils(byte slaveNum, ushort startAddr, List<bool> values)
        {
            List<byte> pdu = new List<byte> { slaveNum, (byte)(values.Count == 1 ? 0x05 : 0x0F), (byte)(startAddr >> 8), (byte)startAddr };
            if (values.Count == 1)
            {
                // A single coil is switched on with FF 00 and off with 00 00.
                pdu.AddRange(new byte[] { (byte)(values[0] ? 0xFF : 0x00), 0x00 });
            }
            else
            {
                byte[] bits = new byte[(values.Count + 7) / 8];
                for (int i = 0; i < values.Count; i++)
                {
                    // Packs the coils low bit first into ceil(count / 8) bytes; for example, 10
                    // values with only the first and the last true give 01 02.
                    bits[i / 8] |= (byte)(values[i] ? 1 << (i % 8) : 0);
                }
                // The quantity goes big-endian, followed by the byte count and then the packed
                // bits.
                pdu.AddRange(new byte[] { (byte)(values.Count >> 8), (byte)values.Count, (byte)bits.Length });
                pdu.AddRange(bits);
            }
            return Write(pdu);
        }

        /// <summary>
        /// 用06写一个寄存器
        /// </summary>
        protected PrirelinResult<bool> WriteOneRegister<T>(byte slaveNum, ushort startAddr, List<T> values)
        {
            byte[] bytes = RegisterBytes(values);
            // Only the first two bytes of the converted values are sent, which is one register.
            return Write(new List<byte> { slaveNum, 0x06, (byte)(startAddr >> 8), (byte)startAddr, bytes[0], bytes[1] });
        }

        /// <summary>
        /// 写多个寄存器：默认用10，指定06时逐个寄存器写
        /// </summary>
        protected PrirelinResult<bool> WriteRegisters<T>(byte slaveNum, ushort startAddr, List<T> values, byte funcCode = 0x10)
        {
            byte[] bytes = RegisterBytes(values);
            if (funcCode == 0x06)
            {
                for (int i = 0; i < bytes.Length; i += 2)
                {
                    // Register i of the converted data goes to startAddr + i. The first failure is
                    // returned and later registers are not written.
                    var result = WriteOneRegister(slaveNum, (ushort)(startAddr + i / 2), new List<byte> { bytes[i], bytes[i + 1] });
                    if (!result.IsSuccess)
                    {
                        return result;
                    }
                }
                return PrirelinResult.CreateSuccessResult(true);
            }
            // The quantity's high byte is fixed at 0, followed by its low byte and the byte count;
            // two shorts give quantity 2 and byte count 4.
            List<byte> pdu = new List<byte> { slaveNum, funcCode, (byte)(startAddr >> 8), (byte)startAddr, 0, (byte)(bytes.Length / 2), (byte)bytes.Length };
            pdu.AddRange(bytes);
            return Write(pdu);
        }

        /// <summary>
        /// 把寄存器的字节转换为数值
        /// </summary>
        protected IEnumerable<T> ReadValuesByBytes<T>(List<byte> bytes)
        {
            // A new transform copies the current EndianType on each call, so a change takes effect
            // with the next read.
            var transform = new ByteTransformBase { EndianType = EndianType };
            // bool is sized as 1 byte here because Marshal.SizeOf reports its marshalled size, not
            // one byte.
            int size = typeof(T) == typeof(bool) ? 1 : Marshal.SizeOf(typeof(T));
            // The bytes are cut into chunks of size bytes, and a partial chunk at the end is
            // dropped. For example, 12 34 56 78 read as int with ABCD gives 0x12345678, and read
            // as short gives 0x1234 and 0x5678.
            for (int i = 0; i + size <= bytes.Count; i += size)
            {
                byte[] part = bytes.GetRange(i, size).ToArray();
                object value = typeof(T) == typeof(byte) ? part[0]
                    : typeof(T) == typeof(bool) ? part[0] != 0
                    : typeof(T) == typeof(short) ? transform.ToInt16(part)
                    : typeof(T) == typeof(ushort) ? (ushort)transform.ToInt16(part)
                    : typeof(T) == typeof(int) ? transform.ToInt32(part)
                    : typeof(T) == typeof(float) ? transform.ToSingle(part)
                    : typeof(T) == typeof(double) ? (object)transform.ToDouble(part)
                    : throw new PrirelinException($"不支持的数据类型:{typeof(T).Name}");
                yield return (T)value;
            }
        }

        /// <summary>
        /// 把数值转换为寄存器的字节（偶数个）；单个字节放在寄存器的低字节
        /// </summary>
        private byte[] RegisterBytes<T>(List<T> values)
        {
            var transform = new ByteTransformBase { EndianType = EndianType };
            // Each value is converted with the current EndianType; bool and byte values give one
            // byte each.
            List<byte> bytes = values.SelectMany(m => m is byte b ? new[] { b }
                : m is bool f ? transform.GetBytes(f)
                : m is short s ? transform.GetBytes(s)
                : m is ushort u ? transform.GetBytes(u)
                : m is int n ? transform.GetBytes(n)
                : m is float x ? transform.GetBytes(x)
                : m is double d ? transform.GetBytes(d)
                : throw new PrirelinException($"不支持的数据类型:{typeof(T).Name}")).ToList();
            if (bytes.Count % 2 == 1)
            {
                // An odd total is padded to whole registers. A lone byte gets a leading 0 so that
                // it lands in the low byte ({7} becomes 00 07), while longer data gets a trailing
                // 0 ({1, 2, 3} becomes 01 02 03 00).
                bytes.Insert(bytes.Count == 1 ? 0 : bytes.Count, 0);
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// 发送读请求，返回字节数之后的数据
        /// </summary>
        protected abstract PrirelinResult<List<byte>> Read(byte slaveNum, byte funcCode, ushort startAddr, ushort count, ushort respLen);

        /// <summary>
        /// 发送写请求（PDU含站号）
        /// </summary>
        protected abstract PrirelinResult<bool> Write(List<byte> bytes);
    }
}
