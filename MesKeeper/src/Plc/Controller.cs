/*
 * Exposes PLC reads and writes as web API actions. Read and Write take address, type and length or
 * value from the request and check them. Every PLC access goes through UsePlc, which reads the
 * protocol, ip, port and plcName for each call and holds a lock keyed by "ip:port" while the
 * connection is in use. Read places a JSON object in Response.Data. Write parses the value by its
 * type, writes it, and when check is true reads the address back, so the response carries what the
 * PLC now holds. An unknown type throws ArgumentException in both paths.
 */
using System;
using System.Linq;
using System.Text;
using Apewer;
using Apewer.Web;
using Apewer.Surface;
using System.Security.Cryptography;

namespace MesKeeper.Plc
{
    using System.Collections.Concurrent;
    using WellaVia.Utilities.ComTypes;

    /// <summary>
    /// PLC 连接。
    /// </summary>
    [Api("PLC")]
    public class Controller : ApiController<Controller>
    {
        /// <summary>
        /// 最大允许长度。
        /// </summary>
        const int MaxStringLength = 65535;

        /// <summary>
        /// 获取支持的连接协议。
        /// </summary>
        public object Protocols()
        {
            // Turns each protocol entry into an object with a code and a display name for the
            // client.
            return PlcComm.Connection.EnumProtocalType().Map(x => new { code = x.Key, name = x.Value.ToString() });
        }

        /// <summary>
        /// 读
        /// </summary>
        public void Read()
        {
            var address = Request.Parameter("address");
            var type = Request.Parameter("type");
            var length = Request.Parameter("length").Int32();
            if (address.IsEmpty()) { throw new ArgumentNullException("address"); }
            if (type.IsEmpty()) { throw new ArgumentNullException("type"); }
            // Both bounds are checked before the cast below, so a length such as 70000 is rejected
            // instead of wrapping to 4464 as a ushort.
            if (length < 0) { throw new ArgumentOutOfRangeException("length", string.Format("指定的长度【{0}】无效。", length)); }
            if (length > MaxStringLength) { throw new ArgumentOutOfRangeException("length", string.Format("指定的长度【{0}】超过了允许的最大值【{1}】。", length, MaxStringLength)); }
            Read(address, type, (ushort)length);
        }

        /// <summary>
        /// 写
        /// </summary>
        public void Write()
        {
            var address = Request.Parameter("address");
            var type = Request.Parameter("type");
            var value = this.Request.Parameter("value");
            // When check is true, each successful write is followed by a Read of the same address,
            // which sets the response data.
            var checks = Request.Parameter("check").Boolean();
            if (address.IsEmpty()) { throw new ArgumentNullException("address"); }
            if (type.IsEmpty()) { throw new ArgumentNullException("type"); }
            if (value.IsEmpty()) { throw new ArgumentNullException("value"); }
            // 验证类型与值。
            switch (type.Lower())
            {
                case "bool":
                case "boolean":
                    {
                        // A number (not 0 is true) or true / false: both parses run, hence the single |.
                        Int16 x; bool b; if (short.TryParse(value, out x) | bool.TryParse(value, out b))
                        {
                            // Given "true", the short parse fails and leaves x at 0 while b is
                            // true, so true is written. "5" writes true through x, and "0" or
                            // "false" writes false. A value that fits neither parse falls through
                            // to the invalid-value error.
                            UsePlc(conn => conn.Write(address, x != 0 || b));
                            // Length 0 is enough here because only the text type uses the length.
                            if (checks) { Read(address, type, 0); }
                            return;
                        }
                    }
                    // Reaching this break means the value did not parse for its type. Control then
                    // falls to the final throw.
                    break;
                case "word":
                case "int16":
                case "short":
                    {
                        short x; if (short.TryParse(value, out x))
                        {
                            UsePlc(conn => conn.Write(address, x));
                            if (checks) { Read(address, type, 0); }
                            return;
                        }
                    }
                    break;
                case "int32":
                    {
                        int x; if (int.TryParse(value, out x))
                        {
                            UsePlc(conn => conn.Write(address, x));
                            if (checks) { Read(address, type, 0); }
                            return;
                        }
                    }
                    break;
                case "float":
                case "single":
                    {
                        float x; if (float.TryParse(value, out x))
                        {
                            UsePlc(conn => conn.Write(address, x));
                            if (checks) { Read(address, type, 0); }
                            return;
                        }
                    }
                    break;
                case "double":
                    {
                        double x; if (double.TryParse(value, out x))
                        {
                            UsePlc(conn => conn.Write(address, x));
                            if (checks) { Read(address, type, 0); }
                            return;
                        }
                    }
                    break;
                case "text":
                case "ascii":
                case "string":
                    {
                        if (value == null) { value = ""; }
                        // This cap keeps value.Length within ushort range for the read-back cast
                        // below.
                        if (value.Length > MaxStringLength) { throw new ArgumentException(string.Format("文本的长度【{0}】超过了允许的最大值【{1}】。", value.Length, MaxStringLength)); }
                        UsePlc(conn => conn.Write(address, value));
                        // The read-back uses the written length, so exactly the characters just
                        // written are read and returned.
                        if (checks) { Read(address, type, (ushort)value.Length); }
                    } return;
                default: throw new ArgumentException("数据类型【" + type + "】无效。");
            }
            // Only the parse-failure breaks reach this line. Every successful case and every
            // unknown type leaves the switch earlier.
            throw new ArgumentException("值【" + value + "】无效。");
        }

        #region 帮助

        /// <summary>
        /// The lock key is the "ip:port" text, so concurrent requests to one PLC endpoint run one
        /// at a time, while different endpoints can run in parallel.
        /// </summary>
        TResult UsePlc<TResult>(Func<PlcComm.Connection, TResult> callback)
        {
            if (callback == null) { throw new ArgumentNullException("callback"); }
            var protocol = Request.Parameter("protocol", "protocolType");
            var ip = Request.Parameter("ip");
            var port = Request.Parameter("port").Int32();
            var plcName = Request.Parameter("plcName");
            // 尝试连接 PLC。
            return StringLocker.InLock(string.Format("{0}:{1}", ip, port), () => PlcComm.Connection.Use(protocol, ip, port, plcName, callback));
        }

        void UsePlc(Action<PlcComm.Connection> callback)
        {
            if (callback == null) { throw new ArgumentNullException("callback"); }
            // Wraps the action so it returns null, letting writes share the same locked connection
            // path as reads.
            UsePlc<object>(conn => { callback(conn); return null; });
        }

        void Read(string address, string type, ushort length = 0)
        {
            if (address.IsEmpty()) { throw new ArgumentNullException("address"); }
            if (type.IsEmpty()) { throw new ArgumentNullException("type"); }
            // 类型
            switch (type.Lower())
            {
                case "bool":
                case "boolean":
                    {
                        var value = UsePlc(conn => conn.Boolean(address));
                        // Every non-text reply has the same shape: the requested address and type
                        // as given, plus the value read.
                        Response.Data = Json.From(new { address = address, type = type, value = value });
                    } return;
                case "word":
                case "int16":
                case "short":
                    {
                        var value = UsePlc(conn => conn.Int16(address));
                        Response.Data = Json.From(new { address = address, type = type, value = value });
                    } return;
                case "int32":
                    {
                        var value = UsePlc(conn => conn.Int32(address));
                        Response.Data = Json.From(new { address = address, type = type, value = value });
                    } return;
                case "float":
                case "single":
                    {
                        var value = UsePlc(conn => conn.Single(address));
                        Response.Data = Json.From(new { address = address, type = type, value = value });
                    } return;
                case "double":
                    {
                        var value = UsePlc(conn => conn.Double(address));
                        Response.Data = Json.From(new { address = address, type = type, value = value });
                    } return;
                case "text":
                case "ascii":
                case "string":
                    {
                        // When the length is 0 the PLC is not contacted and the text is empty.
                        // Otherwise that many characters are read as ASCII.
                        var text = length < 1 ? "" : UsePlc(conn => conn.String(address, length, Encoding.ASCII));
                        // The hex field renders the ASCII bytes of the text, so "AB" reports the
                        // bytes 0x41 and 0x42. Characters that do not print still show up in it.
                        var hex = Apewer.BytesUtility.ToHex(Encoding.ASCII.GetBytes(text));
                        Response.Data = Json.From(new { address = address, type = type, length = length, text = text, hex = hex });
                    } return;
                default: throw new ArgumentException("数据类型【" + type + "】无效。");
            }
        }

        #endregion
    }
}
