/*
 * Relays the Sent and Received events of SocketExtensions to two settable listeners; while a
 * listener is unset, its messages are dropped.
 */
using System;
using System.Net;

using WellaVia.Cores;

namespace PlcComm
{
	/// <summary>
	/// PLC 通讯的全局设置：报文收发的监听。
	/// </summary>
	public static class Config
	{

		/// <summary>
		/// 已发送报文（远程端点，报文）。
		/// </summary>
		public static Action<EndPoint, byte[]> OnSocketSent { get; set; }

		/// <summary>
		/// 已接收报文（本地端口，远程端点，报文）。
		/// </summary>
		public static Action<int, EndPoint, byte[]> OnSocketReceived { get; set; }

		/// <summary>
		/// Runs once, when Config is first touched, so traffic before that point is not relayed.
		/// </summary>
		static Config()
		{
			SocketExtensions.Sent += (socket, data) => OnSocketSent?.Invoke(socket.RemoteEndPoint, data);
			// A local endpoint that is not an IPEndPoint is reported as port 0.
			SocketExtensions.Received += (socket, data) => OnSocketReceived?.Invoke((socket.LocalEndPoint as IPEndPoint)?.Port ?? 0, socket.RemoteEndPoint, data);
		}

	}
}
