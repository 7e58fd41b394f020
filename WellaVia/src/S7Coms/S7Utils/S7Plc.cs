/*
 * Speaks S7 over a CommUnitS7 in three stages. Connect opens TCP, sends a fixed connection request
 * and a setup job, and keeps the PDU size that the PLC answers. Read and Write then split a byte
 * range into chunks that fit that size and send each chunk through Exchange as one job. Exchange
 * adds a fixed header with a rising reference number and strips the 19-byte reply header.
 * S7Address parses the address text and builds the request item for every chunk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using WellaVia.Cores;
using WellaVia.Utilities.Exceptions;
using WellaVia.Utilities.Results;

namespace WellaVia.S7Coms.S7Utils
{
    /// <summary>
    /// S7协议：COTP连接、通讯设置、读写变量（ISO on TCP）
    /// </summary>
    public class S7Plc
    {
        private CommUnitS7 _commUnit;
        /// <summary>
        /// Starts at 240 until Connect replaces it with the negotiated value. Read and Write derive
        /// their chunk sizes from this field, so it must be set before they run.
        /// </summary>
        private int _pduSize = 240;
        /// <summary>
        /// Exchange increments this before each job. Only its 16 bits go into the header, and it
        /// wraps from 65535 to 0.
        /// </summary>
        private ushort _pduRef;

        public bool IsConnected => _commUnit != null && _commUnit.IsConnected;

        public S7Plc()
        {
        }

        /// <summary>
        /// 连接：TCP连接后发送COTP连接请求（目标TSAP由机架和槽号决定），再协商PDU大小
        /// </summary>
        public PrirelinResult Connect(ConnectionOptions options)
        {
            // Closing any previous unit first lets Connect be called again on the same instance.
            Disconnect();
            // A port of 0 or less falls back to 102.
            _commUnit = new CommUnitS7(options.Ip, options.Port > 0 ? options.Port : 102) { ConnectTimeout = options.ConnectTimeout, ReadTimeout = options.ReadTimeout };
            var open = _commUnit.Open(options.ConnectTimeout);
            if (!open.IsSuccess)
            {
                return new PrirelinResult(false, open.Message);
            }
            // The last byte packs rack and slot as rack*32+slot: rack 0, slot 2 gives 2, and rack
            // 1, slot 3 gives 35. The cast keeps only the low 8 bits.
            var cotp = _commUnit.SendAndReceive(new List<byte> { 0x03, 0x00, 0x00, 0x16, 0x11, 0xE0, 0x00, 0x00, 0x00, 0x01, 0x00, 0xC0, 0x01, 0x0A, 0xC1, 0x02, 0x01, 0x00, 0xC2, 0x02, 0x01, (byte)(options.Rack * 32 + options.Slot) });
            // The reply is accepted only when it has at least 6 bytes and byte 5 is 0xD0. Any
            // other reply closes the connection again.
            if (!cotp.IsSuccess || cotp.Datas.Count < 6 || cotp.Datas[5] != 0xD0)
            {
                Disconnect();
                return new PrirelinResult(false, cotp.IsSuccess ? "PLC拒绝了COTP连接" : cotp.Message);
            }
            // The setup job goes through Exchange, so it uses the first reference number of this
            // connection.
            var setup = Exchange(new byte[] { 0xF0, 0x00, 0x00, 0x01, 0x00, 0x01, 0x03, 0xC0 }, new byte[0]);
            if (!setup.IsSuccess || setup.Datas.Count < 8)
            {
                Disconnect();
                return new PrirelinResult(false, setup.IsSuccess ? "通讯设置的响应不完整" : setup.Message);
            }
            // After Exchange strips the header, bytes 6 and 7 of the reply hold the PDU size
            // big-endian: 0x01 0xE0 gives 480.
            _pduSize = setup.Datas[6] << 8 | setup.Datas[7];
            return new PrirelinResult();
        }

        public void Disconnect()
        {
            // Does nothing when Connect was never called.
            _commUnit?.Close();
        }

        /// <summary>
        /// 读取，length为字节数；位地址（DBX、带".位"）读一个位
        /// </summary>
        public PrirelinResult<T> Read<T>(string address, ushort length)
        {
            try
            {
                var addr = new S7Address(address);
                var result = new PrirelinResult<T>();
                List<byte> bytes = new List<byte>();
                // A bit address always reads one item and ignores length. A byte address with
                // length 0 skips the loop and returns success with empty Datas.
                int count = addr.IsBit ? 1 : length;
                for (int offset = 0; offset < count;)
                {
                    // Each chunk is at most _pduSize - 18 bytes. With 240 that is 222, so 500
                    // bytes are read as 222, 222 and 56.
                    int size = Math.Min(count - offset, _pduSize - 18);
                    // The parameter holds one read item, whose start moves forward by offset bytes
                    // for each chunk.
                    var reply = Exchange(new byte[] { 0x04, 0x01 }.Concat(addr.Item(offset, size)).ToArray(), new byte[0]);
                    if (!reply.IsSuccess)
                    {
                        return new PrirelinResult<T>(false, reply.Message);
                    }
                    // Only 0xFF at index 2 of the stripped reply passes. The chunk's data starts
                    // at index 6.
                    if (reply.Datas.Count < 6 || reply.Datas[2] != 0xFF)
                    {
                        return new PrirelinResult<T>(false, $"读取{address}失败，返回码:{(reply.Datas.Count > 2 ? reply.Datas[2] : 0):X2}");
                    }
                    // Take(size) drops any bytes past the chunk. A shorter reply adds fewer bytes
                    // without any error.
                    bytes.AddRange(reply.Datas.Skip(6).Take(size));
                    offset += size;
                }
                // Cast<T> unboxes each byte, so T must be byte. For any other T this throws
                // InvalidCastException, which the catch turns into a failed result.
                result.Datas.AddRange(bytes.Cast<T>());
                return result;
            }
            catch (Exception ex)
            {
                // Address errors from S7Address and any other exception come back as a failed
                // result rather than being thrown.
                return new PrirelinResult<T>(false, ex.Message);
            }
        }

        /// <summary>
        /// 写入字节；位地址写第一个字节是否非0
        /// </summary>
        public PrirelinResult Write(string address, byte[] value)
        {
            try
            {
                var addr = new S7Address(address);
                // An empty value with a byte address sends nothing and returns success. With a bit
                // address, value[0] throws, and the catch reports that as a failed result.
                int count = addr.IsBit ? 1 : value.Length;
                for (int offset = 0; offset < count;)
                {
                    // Write chunks are at most _pduSize - 28 bytes, which is 212 with 240.
                    int size = Math.Min(count - offset, _pduSize - 28);
                    // A bit write sends a fixed 4-byte header, then 1 if value[0] is non-zero and
                    // 0 otherwise. A byte write sends a header whose last two bytes hold the chunk
                    // length in bits, big-endian (10 bytes give 80, that is 0x00 0x50), followed
                    // by that chunk of value.
                    byte[] data = addr.IsBit
                        ? new byte[] { 0x00, 0x03, 0x00, 0x01, (byte)(value[0] != 0 ? 1 : 0) }
                        : new byte[] { 0x00, 0x04, (byte)(size * 8 >> 8), (byte)(size * 8) }.Concat(value.Skip(offset).Take(size)).ToArray();
                    var reply = Exchange(new byte[] { 0x05, 0x01 }.Concat(addr.Item(offset, size)).ToArray(), data);
                    if (!reply.IsSuccess)
                    {
                        return new PrirelinResult(false, reply.Message);
                    }
                    // Only index 2 of the stripped reply is checked, and only 0xFF passes.
                    if (reply.Datas.Count < 3 || reply.Datas[2] != 0xFF)
                    {
                        return new PrirelinResult(false, $"写入{address}失败，返回码:{(reply.Datas.Count > 2 ? reply.Datas[2] : 0):X2}");
                    }
                    offset += size;
                }
                return new PrirelinResult();
            }
            catch (Exception ex)
            {
                return new PrirelinResult(false, ex.Message);
            }
        }

        /// <summary>
        /// 发送一个S7作业，返回确认报文头之后的参数和数据
        /// </summary>
        private PrirelinResult<byte> Exchange(byte[] param, byte[] data)
        {
            // Before Connect, this returns a failed result instead of throwing.
            if (_commUnit == null)
            {
                return new PrirelinResult<byte>(false, "PLC未连接");
            }
            _pduRef++;
            // The header is 17 bytes. Bytes 2 and 3 are placeholders for the total length, bytes
            // 11 and 12 hold the reference, and bytes 13 to 16 hold the parameter and data
            // lengths, all big-endian.
            List<byte> request = new List<byte> { 0x03, 0x00, 0x00, 0x00, 0x02, 0xF0, 0x80, 0x32, 0x01, 0x00, 0x00, (byte)(_pduRef >> 8), (byte)_pduRef, (byte)(param.Length >> 8), (byte)param.Length, (byte)(data.Length >> 8), (byte)data.Length };
            request.AddRange(param);
            request.AddRange(data);
            // The length is written only after parameter and data are appended, so it covers the
            // header as well. A one-item read is 17 + 14 = 31 bytes.
            request[2] = (byte)(request.Count >> 8);
            request[3] = (byte)request.Count;
            var reply = _commUnit.SendAndReceive(request);
            if (!reply.IsSuccess)
            {
                return reply;
            }
            // A reply must have at least 19 bytes, with 0x32 at index 7 and 0x03 at index 8.
            if (reply.Datas.Count < 19 || reply.Datas[7] != 0x32 || reply.Datas[8] != 0x03)
            {
                return new PrirelinResult<byte>(false, "S7响应格式错误");
            }
            // Bytes 17 and 18 must both be 0. Otherwise their hex pair becomes the message; for
            // example, 0x81 and 0x04 give "S7错误:8104".
            if (reply.Datas[17] != 0 || reply.Datas[18] != 0)
            {
                return new PrirelinResult<byte>(false, $"S7错误:{reply.Datas[17]:X2}{reply.Datas[18]:X2}");
            }
            // Removing the 19 header bytes leaves the returned parameter at index 0. Read and
            // Write index from that point, so they find the return code at 2 and the data at 6.
            reply.Datas.RemoveRange(0, 19);
            return reply;
        }

        /// <summary>
        /// S7地址："DB1.DBB10"、"DB1.DBW10"、"DB1.DBX10.3"、"M10"、"MW10"、"I0.1"、"Q0.0"、"VB100"（S7-200的V区即DB1）
        /// </summary>
        private sealed class S7Address
        {
            private readonly byte _area;
            private readonly int _db;
            private readonly int _start;
            private readonly int _bit;

            public bool IsBit { get; }

            public S7Address(string address)
            {
                // Null becomes an empty string, which matches no area and so throws below.
                string text = (address ?? string.Empty).Trim().ToUpperInvariant();
                // In the DB form, the digits between "DB" and the first dot are the DB number. The
                // text after the dot may start with another "DB": "DB1.DBW10" leaves "W10", and
                // "DB1.10" leaves "10".
                if (text.StartsWith("DB"))
                {
                    int dot = text.IndexOf('.');
                    if (dot < 0 || !int.TryParse(text.Substring(2, dot - 2), out _db))
                    {
                        throw new PrirelinException("地址错误:" + address);
                    }
                    _area = 0x84;
                    text = text.Substring(dot + 1);
                    text = text.StartsWith("DB") ? text.Substring(2) : text;
                }
                else
                {
                    _area = text.StartsWith("V") ? (byte)0x84 : text.StartsWith("M") ? (byte)0x83
                        : text.StartsWith("I") || text.StartsWith("E") ? (byte)0x81
                        : text.StartsWith("Q") || text.StartsWith("A") ? (byte)0x82 : (byte)0;
                    _db = text.StartsWith("V") ? 1 : 0;
                    text = text.Length > 0 ? text.Substring(1) : text;
                }
                // Only X matters here, and it marks a bit address. W, D and R do not change how
                // many bytes are read, since that comes from the caller's length.
                char size = text.Length > 0 && "XBWDR".IndexOf(text[0]) >= 0 ? text[0] : ' ';
                // TrimStart removes every leading size letter, so "W10.2" splits into "10" and
                // "2".
                string[] parts = text.TrimStart('X', 'B', 'W', 'D', 'R').Split('.');
                // An address is a bit address if it has an X or a ".bit" part. "M10.3" is a bit
                // without any X, and "DB1.DBX10" without a bit part means bit 0 of byte 10.
                IsBit = size == 'X' || parts.Length == 2;
                // The byte number must be plain digits, because NumberStyles.None rejects signs
                // and spaces. A bit number above 7 throws.
                if (_area == 0 || parts.Length > 2 || !int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out _start)
                    || (parts.Length == 2 && (!int.TryParse(parts[1], out _bit) || _bit > 7)))
                {
                    throw new PrirelinException("地址错误:" + address);
                }
            }

            /// <summary>
            /// 读写项：传输类型（位或字节）、数量、DB号、区、位地址
            /// </summary>
            public byte[] Item(int offset, int count)
            {
                // Counts in bits: byte 10, bit 3 at offset 0 gives 83. A chunk offset of 222 from
                // byte 10 gives 1856. Only the low 24 bits are sent, while count and the DB number
                // go out as 16 bits each.
                int bitAddress = (_start + offset) * 8 + _bit;
                return new byte[] { 0x12, 0x0A, 0x10, (byte)(IsBit ? 0x01 : 0x02), (byte)(count >> 8), (byte)count, (byte)(_db >> 8), (byte)_db, _area, (byte)(bitAddress >> 16), (byte)(bitAddress >> 8), (byte)bitAddress };
            }
        }
    }
}
