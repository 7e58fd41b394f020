/*
 * Converts numbers and strings to and from the byte layout a device uses. Outgoing values go from
 * host bytes to big-endian (ABCD) and then through Order. Incoming bytes take the reverse path
 * through ToHost, so one Order method serves both directions. EndianType affects only values of 4
 * bytes or more, and IsStringReverseByteWord affects only strings.
 */
using System;
using System.Linq;
using System.Text;
using WellaVia.Utilities.ComTypes;

namespace WellaVia.Cores
{
    /// <summary>
    /// 数值与设备字节的转换。16位数据高字节在前，32/64位数据按EndianType排列
    /// </summary>
    public class ByteTransformBase
    {
        public virtual EndianType EndianType { get; set; }

        /// <summary>
        /// 字符串是否在每个字内交换字节
        /// </summary>
        public bool IsStringReverseByteWord { get; set; }

        /// <summary>
        /// 把高位在前（ABCD）的字节排成设备的顺序；这些排列都是自身的逆，读写共用
        /// </summary>
        public byte[] Order(byte[] data)
        {
            // Two-byte values are returned untouched, so 16-bit data is always high byte first.
            if (data.Length < 4 || EndianType == EndianType.ABCD)
            {
                return data;
            }
            byte[] result = new byte[data.Length];
            for (int i = 0; i < data.Length; i += 2)
            {
                // For input A B C D, BADC swaps the bytes within each word (B A D C) and CDAB
                // reverses the word order (C D A B; eight bytes A to H give G H E F C D A B). Any
                // other value reverses all the bytes (D C B A).
                switch (EndianType)
                {
                    case EndianType.BADC:
                        result[i] = data[i + 1];
                        result[i + 1] = data[i];
                        break;
                    case EndianType.CDAB:
                        result[i] = data[data.Length - 2 - i];
                        result[i + 1] = data[data.Length - 1 - i];
                        break;
                    default:
                        result[i] = data[data.Length - 1 - i];
                        result[i + 1] = data[data.Length - 2 - i];
                        break;
                }
            }
            return result;
        }

        private byte[] FromHost(byte[] hostBytes)
        {
            // BitConverter yields host order, so on little-endian machines the bytes are reversed
            // first to reach the big-endian form Order expects.
            return Order(BitConverter.IsLittleEndian ? Enumerable.Reverse(hostBytes).ToArray() : hostBytes);
        }

        private byte[] ToHost(byte[] data, int size)
        {
            // 不足的字节（例如只读到一个线圈）在高位补0
            byte[] value = new byte[size];
            // Short input is right-aligned and longer input keeps only its first size bytes. For
            // example, a single byte 0x01 read for a 4-byte int becomes 00 00 00 01.
            Array.Copy(data, 0, value, Math.Max(0, size - data.Length), Math.Min(size, data.Length));
            value = Order(value);
            // Converts from big-endian back to host order; for example, ToInt16 of 12 34 gives
            // 0x1234.
            return BitConverter.IsLittleEndian ? Enumerable.Reverse(value).ToArray() : value;
        }

        public byte[] GetBytes(bool value) => new byte[] { (byte)(value ? 1 : 0) };

        public byte[] GetBytes(short value) => FromHost(BitConverter.GetBytes(value));

        public byte[] GetBytes(ushort value) => FromHost(BitConverter.GetBytes(value));

        public byte[] GetBytes(int value) => FromHost(BitConverter.GetBytes(value));

        public byte[] GetBytes(float value) => FromHost(BitConverter.GetBytes(value));

        public byte[] GetBytes(double value) => FromHost(BitConverter.GetBytes(value));

        public virtual byte[] GetBytes(string value)
        {
            return ReverseWords(Encoding.ASCII.GetBytes(value ?? string.Empty));
        }

        /// <summary>
        /// Any nonzero byte counts as true, so an empty array gives false.
        /// </summary>
        public bool ToBoolean(byte[] data) => data.Any(m => m != 0);

        public short ToInt16(byte[] data) => BitConverter.ToInt16(ToHost(data, 2), 0);

        public int ToInt32(byte[] data) => BitConverter.ToInt32(ToHost(data, 4), 0);

        public float ToSingle(byte[] data) => BitConverter.ToSingle(ToHost(data, 4), 0);

        public double ToDouble(byte[] data) => BitConverter.ToDouble(ToHost(data, 8), 0);

        public string ToString(byte[] data)
        {
            // Trailing NUL padding from fixed-length device strings is removed after decoding.
            return Encoding.ASCII.GetString(ReverseWords(data)).TrimEnd('\0');
        }

        private byte[] ReverseWords(byte[] data)
        {
            byte[] result = data.ToArray();
            // Swaps each byte pair when the flag is set, so "ABCD" becomes "BADC", and an odd last
            // byte stays in place. The swap is its own inverse, so writing and reading share it.
            for (int i = 0; IsStringReverseByteWord && i + 1 < result.Length; i += 2)
            {
                result[i] = data[i + 1];
                result[i + 1] = data[i];
            }
            return result;
        }
    }
}
