/*
 * Receives barcodes over TCP, either by listening on a port or by connecting to a remote endpoint,
 * and passes each one with the peer's IP and port to a handler. Both modes loop forever, log each
 * state change and retry after the Retry interval. Each received chunk of up to 1024 bytes is cut
 * down by Barcode, and an empty read ends a connection only when Online reports the peer gone. The
 * Action overloads always answer Continue, so only a Func handler can stop a connection.
 */
using Apewer;
using Apewer.Network;

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace MesKeeper.Mes;

public class TcpScanner
{

	public Logger Logger { get; set; }

	private void Log(params object[] messages)
	{
		Logger?.Text("TcpScanner " + TextUtility.Join(" | ", messages));
	}

	/// <summary>
	/// Poll waits up to 1000 microseconds, and a socket that reads as ready with 0 bytes available
	/// means the peer closed, so that case returns false.
	/// </summary>
	private static bool Online(Socket socket)
	{

		// 检查是否有断开标记。
		if (socket == null) return false;

		// 检查连接状态。
		var poll = socket.Poll(1000, SelectMode.SelectRead);
		var available = socket.Available;
		return !(poll && available == 0);

	}

	/// <summary>
	/// Splits on CR and LF and keeps the first piece returned by TextUtility.Trim, so "A1\r\n"
	/// gives "A1".
	/// </summary>
	private static string Barcode(string content)
	{
		if (content.IsEmpty()) return "";
		return TextUtility.Trim(content.Split(new char[] { '\r', '\n' })).First();
	}

	/// <summary>
	/// 运行服务器，端口被占用时自动等待并尝试再次占用端口。
	/// </summary>
	public void RunServer(int port, int retry, Func<string, int, string, JumpStatement> handler)
	{

		if (handler == null) throw new ArgumentNullException("handler");

		var localEP = new IPEndPoint(IPAddress.Any, port);
		while (true)
		{

			// 监测端口是否被占用。
			if (NetworkUtility.ActiveTcpPorts().Contains(port))
			{
				Log("RunServer", $"Port = {port}", "Error", $"端口 {port} 已被使用，无法启动监听。");
				Thread.Sleep(retry);
				continue;
			}

			var shutdown = false;
			var realPort = 0;
			try
			{
				using (var tcpServ = new TcpServer(localEP))
				{
					// Set only once the listener exists, so Shutdown is logged only for servers
					// that actually opened.
					shutdown = true;
					realPort = tcpServ.Port;
					Log("RunServer", $"Port = {realPort}", $"Listening");
					tcpServ.Accept(socket =>
					{
						var remoteEP = socket.RemoteEndPoint as IPEndPoint;
						var remoteIP = remoteEP.Address.ToString();
						var remotePort = remoteEP.Port;
						Log("RunServer", $"Port = {realPort}", $"EndPoint = {remoteIP}:{remotePort}", $"Established");
						try
						{
							while (true)
							{
								var rev = NetworkUtility.Receive(socket, 1024);
								var revSize = rev.Length;
								if (revSize < 1)
								{
									if (!Online(socket)) break;
								}
								else
								{
									var barcode = Barcode(rev.Text());
									if (barcode.NotEmpty())
									{
										Log("RunServer", $"Port = {realPort}", $"EndPoint = {remoteIP}:{remotePort}", $"Received", "Barcode = " + barcode);
										var goes = handler.Invoke(remoteIP, remotePort, barcode);
										// Break ends only this connection's read loop; the
										// listener keeps accepting.
										if (goes == JumpStatement.Break) break;
									}
								}
							}
						}
						finally
						{
							Log("RunServer", $"Port = {realPort}", $"EndPoint = {remoteIP}:{remotePort}", $"Closed");
						}
					});
				}
			}
			catch (Exception ex)
			{
				Log("RunServer", $"Port = {realPort}", "Error", ex.GetType().Name, ex.Message);
				// With retry 0 or less, the error goes on to the caller instead of looping.
				if (retry > 0) Thread.Sleep(retry);
				else throw;
			}
			finally
			{
				if (shutdown)
				{
					Log("RunServer", $"Port = {realPort}", $"Shutdown");
				}
			}


		}
	}

	/// <summary>
	/// 运行服务器，端口被占用时自动等待并尝试再次占用端口。
	/// </summary>
	public void RunServer(int port, Func<string, int, string, JumpStatement> handler) { RunServer(port, Retry, handler); }

	/// <summary>
	/// 运行服务器，端口被占用时自动等待并尝试再次占用端口。
	/// </summary>
	public void RunServer(int port, int retry, Action<string, int, string> handler)
	{
		if (handler == null) throw new ArgumentNullException("handler");
		RunServer(port, retry, (remoteIP, remotePort, barcode) =>
		{
			handler.Invoke(remoteIP, remotePort, barcode);
			return JumpStatement.Continue;
		});
	}

	/// <summary>
	/// 运行服务器，端口被占用时自动等待并尝试再次占用端口。
	/// </summary>
	public void RunServer(int port, Action<string, int, string> handler) { RunServer(port, Retry, handler); }

	/// <summary>
	/// 运行客户端，连接失败自动重试。
	/// </summary>
	public void RunClient(string ip, int port, int retry, Func<string, int, string, JumpStatement> handler)
	{

		if (handler == null) throw new ArgumentNullException("handler");

		// IPAddress.Parse throws on a malformed ip before the retry loop starts.
		var remoteEP = new IPEndPoint(IPAddress.Parse(ip), port);
		var remoteIpAndPort = ip + ":" + port;
		while (true)
		{

			var shutdown = false;
			try
			{
				using (var tcpClient = new Apewer.Network.TcpClient(remoteEP, retry))
				{
					shutdown = true;
					Log("RunClient", $"EndPoint = " + remoteIpAndPort, $"Connected");
					while (true)
					{
						var data = tcpClient.Receive(1024);
						var revSize = data.Length;
						if (revSize < 1)
						{
							if (!Online(tcpClient.Socket)) break;
						}
						else
						{
							var barcode = Barcode(data.Text());
							if (barcode.NotEmpty())
							{
								Log("RunClient", $"EndPoint = " + remoteIpAndPort, $"Barcode = " + barcode);
								var goes = handler.Invoke(ip, port, barcode);
								// Unlike the server, Break returns from RunClient entirely and
								// stops reconnecting.
								if (goes == JumpStatement.Break) return;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log("RunClient", $"EndPoint = " + remoteIpAndPort, $"Error", ex.GetType().Name, ex.Message);
				// Client errors never reach the caller; every failure waits retry milliseconds and
				// then reconnects.
				RuntimeUtility.Sleep(retry);
			}
			finally
			{
				if (shutdown)
				{
					Log("RunServer", $"EndPoint = " + remoteIpAndPort, $"Closed");
				}
			}

		}

	}


	/// <summary>
	/// 运行客户端，连接失败自动重试。
	/// </summary>
	public void RunClient(string ip, int port, Func<string, int, string, JumpStatement> handler) { RunClient(ip, port, Retry, handler); }

	/// <summary>
	/// 运行客户端，连接失败自动重试。
	/// </summary>
	public void RunClient(string ip, int port, int retry, Action<string, int, string> handler)
	{
		if (handler == null) throw new ArgumentNullException("handler");
		RunClient(ip, port, retry, (remoteIp, remotePort, barcode) =>
		{
			handler.Invoke(remoteIp, remotePort, barcode);
			return JumpStatement.Continue;
		});
	}

	/// <summary>
	/// 运行客户端，连接失败自动重试。
	/// </summary>
	public void RunClient(string ip, int port, Action<string, int, string> handler) { RunClient(ip, port, Retry, handler); }

	/// <summary>
	/// 重试间隔（毫秒）。
	/// </summary>
	public int Retry { get; set; } = 1000;

}
