/*
 * Two loopback test servers, each bound to an ephemeral port, with state that tests read and set
 * directly. ModbusPeer accepts any number of connections, each served on its own background
 * thread. It answers a subset of Modbus function codes against plain arrays, so a test can assert
 * on what a client stored. DropWrites and Drop make it mimic a PLC that loses writes or goes
 * offline. HttpPeer sends every request to a replaceable Handler on a thread-pool thread.
 * Disposing either one stops its listener, which ends its accept loop with an exception that is
 * swallowed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MesKeeper.Tests
{
	/// <summary>
	/// A small Modbus TCP PLC on 127.0.0.1 (ephemeral port): holding registers and coils, FC 1/3/5/6/16.
	/// </summary>
	sealed class ModbusPeer : IDisposable
	{
		readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
		/// <summary>
		/// There is one slot for each 16-bit Modbus address, so any start address in a request
		/// indexes directly.
		/// </summary>
		public readonly ushort[] Registers = new ushort[65536];
		public readonly bool[] Coils = new bool[65536];

		/// <summary>Register writes still to be answered but not stored (a PLC that misses them).</summary>
		public int DropWrites;

		/// <summary>While set, a register write closes the connection (a PLC that goes offline).</summary>
		public volatile bool Drop;

		public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

		public ModbusPeer()
		{
			_listener.Start();
			new Thread(() =>
			{
				try { while (true) { var client = _listener.AcceptTcpClient(); new Thread(() => Serve(client)) { IsBackground = true }.Start(); } }
				catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		public void SetText(int address, string text)
		{
			// An odd-length text is padded with a NUL so that bytes pair into registers, high byte
			// first. For example, "AB" becomes 0x4142.
			var bytes = Encoding.ASCII.GetBytes(text.Length % 2 == 0 ? text : text + "\0");
			for (int i = 0; i < bytes.Length; i += 2) Registers[address + i / 2] = (ushort)(bytes[i] << 8 | bytes[i + 1]);
		}

		void Serve(TcpClient client)
		{
			using (client)
			{
				var stream = client.GetStream();
				try
				{
					while (true)
					{
						var head = ReadFull(stream, 7);
						// Bytes 4 and 5 of the 7-byte MBAP header count the unit id plus the PDU,
						// so the PDU is that length minus 1.
						var pdu = ReadFull(stream, (head[4] << 8 | head[5]) - 1);
						// The connection is closed before any reply is sent, and only for register
						// writes (FC 6 and 16).
						if (Drop && (pdu[0] == 6 || pdu[0] == 16)) return;
						var reply = Answer(pdu);
						var frame = new byte[7 + reply.Length];
						// The transaction and protocol ids are echoed and the unit id is copied.
						// The length is recomputed for the reply PDU plus the unit byte.
						Array.Copy(head, frame, 4);
						frame[4] = (byte)((reply.Length + 1) >> 8);
						frame[5] = (byte)(reply.Length + 1);
						frame[6] = head[6];
						Array.Copy(reply, 0, frame, 7, reply.Length);
						stream.Write(frame, 0, frame.Length);
					}
				}
				catch (IOException) { }
			}
		}

		byte[] Answer(byte[] pdu)
		{
			// For writes, the second field is the value (FC 5/6) or the quantity (FC 16), not a
			// read count.
			int address = pdu[1] << 8 | pdu[2], count = pdu[3] << 8 | pdu[4];
			switch (pdu[0])
			{
				case 1:
					{
						// Coils are packed least-significant bit first, in (count + 7) / 8 bytes.
						// Three coils fit in one byte.
						var reply = new byte[2 + (count + 7) / 8];
						reply[0] = 1; reply[1] = (byte)(reply.Length - 2);
						for (int i = 0; i < count; i++) if (Coils[address + i]) reply[2 + i / 8] |= (byte)(1 << (i % 8));
						return reply;
					}
				case 3:
					{
						var reply = new byte[2 + count * 2];
						reply[0] = 3; reply[1] = (byte)(count * 2);
						for (int i = 0; i < count; i++) { reply[2 + i * 2] = (byte)(Registers[address + i] >> 8); reply[3 + i * 2] = (byte)Registers[address + i]; }
						return reply;
					}
				case 5:
					// Only 0xFF00 switches a coil on; any other value clears it.
					Coils[address] = count == 0xFF00;
					return Echo(pdu);
				case 6:
					// A dropped write is still acknowledged, which is why a client can only detect
					// it by reading back.
					if (DropWrites > 0) DropWrites--; else Registers[address] = (ushort)count;
					return Echo(pdu);
				case 16:
					if (DropWrites > 0) DropWrites--;
					else for (int i = 0; i < count; i++) Registers[address + i] = (ushort)(pdu[6 + i * 2] << 8 | pdu[7 + i * 2]);
					return Echo(pdu);
				default:
					// Unknown function codes get an exception reply: the function code with its
					// high bit set, and exception code 1.
					return new byte[] { (byte)(pdu[0] | 0x80), 1 };
			}
		}

		static byte[] Echo(byte[] pdu)
		{
			// A write is acknowledged by echoing the function code, the address and the value or
			// quantity.
			var reply = new byte[5];
			Array.Copy(pdu, reply, 5);
			return reply;
		}

		static byte[] ReadFull(Stream stream, int length)
		{
			var buffer = new byte[length];
			for (int total = 0; total < length;)
			{
				int count = stream.Read(buffer, total, length - total);
				// A read of zero bytes means the client closed the connection. The IOException
				// ends Serve's loop.
				if (count == 0) throw new IOException("closed");
				total += count;
			}
			return buffer;
		}

		public void Dispose() { _listener.Stop(); }
	}

	/// <summary>
	/// A small MES HTTP server on 127.0.0.1 (ephemeral port): answers each request with the handler's JSON text.
	/// </summary>
	sealed class HttpPeer : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();

		/// <summary>Gets the path and query and the body, returns the JSON text to answer.</summary>
		public Func<string, string, string> Handler = (path, body) => "{}";

		public string Url { get; private set; }

		public HttpPeer()
		{
			// A throwaway TcpListener on port 0 picks a free port. It is then stopped so that
			// HttpListener can claim the port by prefix.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			_listener.Prefixes.Add(Url);
			_listener.Start();
			new Thread(() =>
			{
				try { while (true) { var context = _listener.GetContext(); ThreadPool.QueueUserWorkItem(_ => Answer(context)); } }
				catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		void Answer(HttpListenerContext context)
		{
			string body;
			using (var reader = new StreamReader(context.Request.InputStream)) body = reader.ReadToEnd();
			// PathAndQuery keeps its percent-escapes, so handlers see the query exactly as it was
			// sent.
			var bytes = Encoding.UTF8.GetBytes(Handler(context.Request.Url.PathAndQuery, body));
			context.Response.ContentType = "application/json";
			context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		public void Dispose() { _listener.Close(); }
	}
}
