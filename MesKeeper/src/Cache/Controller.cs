/*
 * Exposes a file-backed key-value cache as web API actions, where each public action pairs one
 * typed Service call with the generic Read or Write helper. Read takes the "key" parameter,
 * fetches the value, optionally converts it to text and passes it to Respond. Respond writes
 * either raw text or a JSON object holding both key and value, depending on the "format"
 * parameter. Write takes "key" and "value", parses the value text into the target type and hands
 * it to the service. A missing key throws before the service is touched.
 */
using Apewer;
using Apewer.Web;
using System;

namespace MesKeeper.Cache
{
    [Api("Cache", null, null)]
    public class Controller : Apewer.Web.ApiController
    {
        private void Respond<T>(string key, T value)
        {
            // Only "plain" or "text" selects a raw text reply; any other value, including an
            // absent parameter, gives the JSON form.
            string format = Request.Parameter("format").Lower();
            //
            if (format == "plain" || format == "text")
            {
                // A null value is sent as an empty body rather than failing.
                string text = value?.ToString() ?? "";
                Response.Text(text, "text/plain");
            }
            else
            {
                // The JSON reply echoes the key next to the value, for example {Key:"a", Value:5}.
                Response.Data = Apewer.Json.From(new { Key = key, Value = value });
            }
        }

        /// <summary>
        /// The formatter lets a type pick its own text form before the reply is built; ReadBytes is
        /// the only caller that passes one.
        /// </summary>
        private void Read<T>(Func<string, T> read, Func<T, string> formatter = null)
        {
            string key = Request.Parameter("key");
            if (key.IsEmpty()) { throw new ArgumentNullException("key"); }
            //
            T value = read(key);
            //
            if (formatter == null)
            {
                Respond(key, value);
            }
            else
            {
                Respond(key, formatter(value));
            }
        }

        private void Write<T>(Func<string, T> parse, Action<string, T> write)
        {
            string key = Request.Parameter("key");
            string valueText = Request.Parameter("value");
            //
            if (key.IsEmpty()) { throw new ArgumentNullException("key"); }
            // Empty value text is accepted only for string and byte[], so those can store empty
            // content; every other type would fail in its Parse call, so the empty case is
            // rejected here as a missing argument instead.
            if (valueText.IsEmpty() && typeof(T) != typeof(string) && typeof(T) != typeof(byte[])) { throw new ArgumentNullException("value"); }
            //
            T value = parse(valueText);
            // Nothing is written unless parsing succeeded, so a malformed value leaves the stored
            // entry unchanged.
            write(key, value);
        }

        /// <summary>
        /// The Service instance keeps no state of its own; all storage goes through its static file
        /// helpers.
        /// </summary>
        private Service Service = new Service();

        public void ReadBytes()
        {
            // Bytes are turned into text by ToX2 with a space separator, so both reply formats
            // carry a string instead of a raw array.
            Read<byte[]>(x => Service.ReadBytes(x), x => x.ToX2(" "));
        }

        public void WriteBytes()
        {
            // The value parameter is read as hex text by FromHex before being stored as raw bytes.
            Write<byte[]>(x => x.FromHex(), (k, v) => Service.WriteBytes(k, v));
        }

        public void ReadString()
        {
            Read<string>(x => Service.ReadString(x));
        }

        public void WriteString()
        {
            Write<string>(x => x, (k, v) => Service.WriteString(k, v));
        }

        public void ReadBoolean()
        {
            Read<bool>(x => Service.ReadBoolean(x));
        }

        public void WriteBoolean()
        {
            // bool.Parse accepts "true" or "false" in any letter case; any other text throws
            // FormatException.
            Write<bool>(x => bool.Parse(x), (k, v) => Service.WriteBoolean(k, v));
        }

        public void ReadInt16()
        {
            Read<Int16>(x => Service.ReadInt16(x));
        }

        public void WriteInt16()
        {
            // Int16.Parse throws OverflowException for text outside -32768 to 32767, for example
            // "40000".
            Write<Int16>(x => Int16.Parse(x), (k, v) => Service.WriteInt16(k, v));
        }

        public void ReadInt32()
        {
            Read<Int32>(x => Service.ReadInt32(x));
        }

        public void WriteInt32()
        {
            Write<Int32>(x => Int32.Parse(x), (k, v) => Service.WriteInt32(k, v));
        }

        public void ReadInt64()
        {
            Read<Int64>(x => Service.ReadInt64(x));
        }

        public void WriteInt64()
        {
            Write<Int64>(x => Int64.Parse(x), (k, v) => Service.WriteInt64(k, v));
        }

        public void ReadUInt16()
        {
            Read<UInt16>(x => Service.ReadUInt16(x));
        }

        public void WriteUInt16()
        {
            Write<UInt16>(x => UInt16.Parse(x), (k, v) => Service.WriteUInt16(k, v));
        }

        public void ReadUInt32()
        {
            Read<UInt32>(x => Service.ReadUInt32(x));
        }

        public void WriteUInt32()
        {
            Write<UInt32>(x => UInt32.Parse(x), (k, v) => Service.WriteUInt32(k, v));
        }

        public void ReadUInt64()
        {
            Read<UInt64>(x => Service.ReadUInt64(x));
        }

        public void WriteUInt64()
        {
            Write<UInt64>(x => UInt64.Parse(x), (k, v) => Service.WriteUInt64(k, v));
        }

        public void ReadSingle()
        {
            Read<Single>(x => Service.ReadSingle(x));
        }

        public void WriteSingle()
        {
            // Single.Parse and Double.Parse use the current culture, so the decimal separator
            // depends on the server's settings.
            Write<Single>(x => Single.Parse(x), (k, v) => Service.WriteSingle(k, v));
        }

        public void ReadDouble()
        {
            Read<Double>(x => Service.ReadDouble(x));
        }

        public void WriteDouble()
        {
            Write<Double>(x => Double.Parse(x), (k, v) => Service.WriteDouble(k, v));
        }
    }
}
