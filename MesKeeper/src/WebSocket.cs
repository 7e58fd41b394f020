/*
 * Runs a minimal WebSocket server that broadcasts text to every connected client. Run starts the
 * listener once and hands each accepted socket to Serve on its own background task. Serve answers
 * the HTTP upgrade handshake, adds the socket to the shared Clients list, then reads client frames
 * until a Close frame arrives or the connection drops. Send copies Clients and writes one unmasked
 * text frame, built by Frame, to each client. Every write to a socket happens under a lock on that
 * socket, so the handshake response, broadcast frames and the Pong and Close replies never
 * interleave on the wire.
 */
using Apewer;

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace MesKeeper
{
	/// <summary>
	/// WebSocket 服务。在 Config.WebSocketPort 上监听（ListenAll 时接受全部地址的连接，否则仅本机），把事件消息推送给已连接的客户端。
	/// </summary>
	static class WebSocket
	{

		/// <summary>
		/// Shared by the accept tasks, Serve and Send, and every access locks the list itself. A
		/// socket is in it only from just before its 101 response until it fails or disconnects.
		/// </summary>
		static readonly List<Socket> Clients = new List<Socket>();

		/// <summary>
		/// Non-null only after Start succeeded, which is what makes a second Run call return at
		/// once.
		/// </summary>
		static TcpListener Listener;

		/// <summary>
		/// 有已连接的客户端。
		/// </summary>
		public static bool Online { get { lock (Clients) return Clients.Count > 0; } }

		/// <summary>
		/// 启动监听。端口无法监听时记录日志并返回。
		/// </summary>
		public static void Run()
		{
			if (Listener != null) return;
			var address = Config.ListenAll ? IPAddress.Any : IPAddress.Loopback;
			try
			{
				Listener = new TcpListener(address, Config.WebSocketPort);
				Listener.Start();
			}
			catch (Exception ex)
			{
				// Resetting to null lets a later Run try the port again instead of stopping at the
				// guard above.
				Listener = null;
				Logger.Write("WebSocket", $"端口 {Config.WebSocketPort} 无法监听。", ex.GetType().Name, ex.Message);
				return;
			}
			Logger.Write("WebSocket", $"已在 {address}:{Config.WebSocketPort} 监听。");
			RuntimeUtility.InBackground(() =>
			{
				while (true)
				{
					// Each accepted connection is served on its own background task, so one slow
					// handshake or reader does not hold up accepting others.
					var socket = Listener.AcceptSocket();
					RuntimeUtility.InBackground(() => Serve(socket));
				}
			});
		}

		/// <summary>
		/// 向全部客户端发送文本帧。发送失败的客户端被移除。此处不写日志（日志本身经此推送）。
		/// </summary>
		public static void Send(string text)
		{
			Socket[] clients;
			// Copying under the lock keeps the list lock out of the network writes, so Serve can
			// add or remove clients while a broadcast is in progress.
			lock (Clients) clients = Clients.ToArray();
			if (clients.Length < 1) return;
			var frame = Frame(0x1, Encoding.UTF8.GetBytes(text ?? ""));
			foreach (var client in clients)
			{
				// Locking the client waits for any handshake or control reply that Serve is
				// sending on the same socket. A failed client is removed and closed here; its
				// Serve loop then fails, finds the client already removed and writes no disconnect
				// log.
				try { lock (client) client.Send(frame); }
				catch
				{
					lock (Clients) Clients.Remove(client);
					client.Close();
				}
			}
		}

		static byte[] Frame(int opcode, byte[] payload)
		{
			var length = payload.Length;
			// The head size follows the WebSocket length encoding: up to 125 bytes fit in the
			// second byte, up to 65535 use a 2-byte extended length, and larger payloads use an
			// 8-byte length. For example, a 300-byte payload gets a 4-byte head whose bytes 1 to 3
			// are 126, 1, 44.
			var head = length < 126 ? 2 : (length < 65536 ? 4 : 10);
			var frame = new byte[head + length];
			// 0x80 sets the FIN bit, so every frame goes out unfragmented; the mask bit in byte 1
			// stays clear because server frames are not masked.
			frame[0] = (byte)(0x80 | opcode);
			if (length < 126) frame[1] = (byte)length;
			else if (length < 65536)
			{
				frame[1] = 126;
				frame[2] = (byte)(length >> 8);
				frame[3] = (byte)length;
			}
			else
			{
				frame[1] = 127;
				// Writes the length big-endian into bytes 2 to 9, with the lowest byte last.
				for (var i = 0; i < 8; i++) frame[9 - i] = (byte)((long)length >> (8 * i));
			}
			Array.Copy(payload, 0, frame, head, length);
			return frame;
		}

		/// <summary>
		/// 登记客户端并完成握手，然后读取客户端的帧：回应 Ping，收到 Close 或连接断开时移除客户端。
		/// </summary>
		static void Serve(Socket socket)
		{
			var remote = socket.RemoteEndPoint?.ToString();
			try
			{
				// 读取握手请求头。
				var header = new StringBuilder();
				var buffer = new byte[1];
				// Reads one byte at a time so nothing past the blank line that ends the request
				// head is consumed. A closed connection or a head longer than 8192 characters ends
				// Serve without a response.
				while (!header.ToString().EndsWith("\r\n\r\n"))
				{
					if (socket.Receive(buffer) < 1 || header.Length > 8192) return;
					header.Append((char)buffer[0]);
				}
				string key = null;
				foreach (var line in header.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					var colon = line.IndexOf(':');
					// Header names are compared after trimming and lowering; if the header appears
					// more than once, the last value wins.
					if (colon > 0 && line.Substring(0, colon).Trim().Lower() == "sec-websocket-key") key = line.Substring(colon + 1).Trim();
				}
				if (key.IsEmpty())
				{
					socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 400 Bad Request\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
					return;
				}
				string accept;
				// The accept value is the Base64 SHA-1 hash of the client key joined with the
				// fixed WebSocket GUID, and the client checks it before treating the connection as
				// upgraded.
				using (var sha1 = SHA1.Create()) accept = Convert.ToBase64String(sha1.ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
				// 先登记再回应握手，并持有该客户端的锁，其间推送的帧等待握手回应发出后再发送。
				lock (socket)
				{
					lock (Clients) Clients.Add(socket);
					socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));
				}
				Logger.Write("WebSocket", $"客户端 {remote} 已连接。");

				// 读取客户端的帧。
				while (true)
				{
					var head = Read(socket, 2);
					if (head == null) break;
					var opcode = head[0] & 0x0F;
					// The low 7 bits hold the length; 126 and 127 mean a 16-bit or a 64-bit
					// big-endian length follows.
					long length = head[1] & 0x7F;
					if (length == 126) { var ext = Read(socket, 2); if (ext == null) break; length = (ext[0] << 8) | ext[1]; }
					else if (length == 127) { var ext = Read(socket, 8); if (ext == null) break; length = 0; foreach (var b in ext) length = (length << 8) | b; }
					var mask = (head[1] & 0x80) != 0 ? Read(socket, 4) : null;
					var payload = Read(socket, (int)length);
					if (payload == null) break;
					// Client payloads are unmasked by XOR with the 4-byte key repeated, so byte i
					// uses key byte i mod 4.
					if (mask != null) for (var i = 0; i < payload.Length; i++) payload[i] ^= mask[i % 4];
					if (opcode == 0x8)
					{
						// Sends the close payload back in a Close frame, then leaves the loop so
						// that finally removes and closes the socket.
						lock (socket) socket.Send(Frame(0x8, payload));
						break;
					}
					// Answers a Ping with a Pong that carries the same payload; text, binary and
					// other frames are read and dropped.
					if (opcode == 0x9) lock (socket) socket.Send(Frame(0xA, payload));
				}
			}
			catch (Exception) { }
			finally
			{
				bool removed;
				// Remove returns false when Send has already dropped this client or when the
				// handshake never registered it. Only registered clients that end here are logged
				// as disconnected.
				lock (Clients) removed = Clients.Remove(socket);
				socket.Close();
				if (removed) Logger.Write("WebSocket", $"客户端 {remote} 已断开。");
			}
		}

		/// <summary>
		/// 读取指定长度的字节，连接断开时返回 null。
		/// </summary>
		static byte[] Read(Socket socket, int length)
		{
			var bytes = new byte[length];
			var done = 0;
			while (done < length)
			{
				// Receive may return fewer bytes than asked for, so the loop keeps reading from
				// the offset reached; zero bytes means the peer closed the connection. A length of
				// 0 returns an empty array without reading.
				var count = socket.Receive(bytes, done, length - done, SocketFlags.None);
				if (count < 1) return null;
				done += count;
			}
			return bytes;
		}

	}
}
