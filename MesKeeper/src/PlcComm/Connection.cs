/*
 * Wraps one WellaVia communication service for a single PLC session. The private constructor
 * creates and connects the service, and Use disposes the connection once the delegate returns or
 * throws. Every read and write passes its result through Check, so a failed result becomes an
 * exception carrying the service's message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using WellaVia.Cores;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;

namespace PlcComm
{
	/// <summary>
	/// 一次 PLC 连接：按协议创建 WellaVia 的通讯服务，连接后读写，释放时断开。
	/// </summary>
	class Connection : ConnectionBase
	{

		private ICommService _service;

		private Connection(string protocol, string address, int port, string plcName)
		{
			int code;
			// A numeric protocol such as "5" is cast to ProtocolType by its code, and any other
			// text goes to the name-based factory.
			var created = int.TryParse(protocol, out code) ? CommServiceFactory.CreateService((ProtocolType)code) : CommServiceFactory.CreateService(protocol);
			_service = Check(created);
			var options = new ConnectionOptions { Ip = address, Port = port, PlcName = plcName };
			Check(_service.Connect(options));
		}

		/// <summary>
		/// 获取支持的协议，键为协议代码。
		/// </summary>
		public static Dictionary<int, ProtocolType> EnumProtocalType()
		{
			// Keys are the enum's integer values; if two members shared a value, ToDictionary
			// would throw.
			return Enum.GetValues(typeof(ProtocolType)).Cast<ProtocolType>().ToDictionary(x => (int)x, x => x);
		}

		/// <summary>
		/// 连接 PLC，执行操作后断开。
		/// </summary>
		public static void Use(string protocol, string address, int port, string plcName, Action<Connection> action)
		{
			if (action == null) throw new ArgumentNullException(nameof(action));
			// Wraps the action in an object-returning function, so both overloads share one
			// connect-and-dispose path.
			Use<object>(protocol, address, port, plcName, conn => { action(conn); return null; });
		}

		/// <summary>
		/// 连接 PLC，执行函数后断开，返回函数的结果。
		/// </summary>
		public static T Use<T>(string protocol, string address, int port, string plcName, Func<Connection, T> function)
		{
			if (function == null) throw new ArgumentNullException(nameof(function));
			using (var connection = new Connection(protocol, address, port, plcName)) return function(connection);
		}

		public override void Dispose()
		{
			_service?.Dispose();
			// Nulling the field makes a second Dispose do nothing. Any read or write after
			// disposal throws NullReferenceException.
			_service = null;
		}

		static T Check<T>(PrirelinResult<T> result)
		{
			Check((PrirelinResult)result);
			return result.Content;
		}

		static void Check(PrirelinResult result)
		{
			if (!result.IsSuccess) throw new Exception(result.Message);
		}

		public override bool Boolean(string address) { return Check(_service.ReadBool(address)); }
		public override short Int16(string address) { return Check(_service.ReadInt16(address)); }
		public override int Int32(string address) { return Check(_service.ReadInt32(address)); }
		public override float Single(string address) { return Check(_service.ReadFloat(address)); }
		public override double Double(string address) { return Check(_service.ReadDouble(address)); }

		/// <summary>
		/// 读取文本，长度为字符数；指定编码时按该编码解码原始字节。
		/// </summary>
		public string String(string address, int length, Encoding encoding = null)
		{
			if (encoding == null) return Check(_service.ReadString(address, (ushort)length));
			// When the service reports a WordLength of 0, the unit count is (length + 1) / 2, so 5
			// characters read 3 units. Otherwise length units are read.
			var units = _service is CommReadWrite rw && rw.WordLength == 0 ? (length + 1) / 2 : length;
			// Only the first length bytes are decoded, and trailing NUL characters are removed, so
			// zero-padded text comes back trimmed.
			return encoding.GetString(Check(_service.Read(address, (ushort)units)).Take(length).ToArray()).TrimEnd('\0');
		}

		public override void Write(string address, bool value) { Check(_service.Write(address, value)); }
		public override void Write(string address, short value) { Check(_service.Write(address, value)); }
		public override void Write(string address, ushort value) { Check(_service.Write(address, value)); }
		public override void Write(string address, int value) { Check(_service.Write(address, value)); }
		public override void Write(string address, float value) { Check(_service.Write(address, value)); }
		public override void Write(string address, double value) { Check(_service.Write(address, value)); }
		public void Write(string address, string value) { Check(_service.Write(address, value)); }

		/// <summary>
		/// 写入 Int16，check 为 true 时读回校验。
		/// </summary>
		public void Write(string address, short value, bool check)
		{
			Write(address, value);
			// The read-back runs only after a successful write, and a mismatch throws with the
			// written value in the message.
			if (check && Int16(address) != value) throw new Exception($"读取值与写入值【{value}】不符。");
		}

	}
}
