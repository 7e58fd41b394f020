using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace Prirelin.Wpf.Barcodes.Sockets
{
    /// <summary>
    /// Holds one socket at a time. Every call returns an empty string, false or null when TcpClient
    /// is null instead of throwing.
    /// </summary>
    public class TcpRawClientService : ITcpRawClientService
    {
        public TcpRawClientService()
        {
        }

        /// <summary>
        /// socket通讯
        /// </summary>
        public Socket? TcpClient { get; set; }

        /// <summary>
        /// Only ConnectAsync, DisConnect and GetConnectionState update this. Send and receive
        /// failures leave it as it was.
        /// </summary>
        public bool IsConnected { get; set; }

        /// <summary>
        /// 设备IP地址
        /// </summary>
        public string? Ip { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// 异步方式连接到指定设备
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        public async Task<bool> ConnectAsync(string ip, int port)
        {
            if (string.IsNullOrEmpty(ip))
            {
                return false;
            }

            var regex = "^\\d{1,3}\\.\\d{1,3}\\.\\d{1,3}\\.\\d{1,3}$";

            if (!Regex.IsMatch(ip, regex))
            {
                return false;
            }

            Ip = ip.Trim();
            Port = port;
            var endPoint = new IPEndPoint(IPAddress.Parse(ip), port);

            var client = new Socket(endPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // A refused or unreachable host throws SocketException here rather than returning
            // false. By then Ip and Port are already overwritten.
            await client.ConnectAsync(endPoint);
            if (client.Connected)
            {
                TcpClient = client;
                // These apply to the synchronous Send and Receive calls.
                TcpClient.ReceiveTimeout = 1500;
                TcpClient.SendTimeout = 1500;
            }
            else
            {
                client?.Dispose();
                TcpClient = null;
            }

            IsConnected = client?.Connected ?? false;
            return IsConnected;
        }

        /// <summary>
        /// 断开连接
        /// </summary>
        public void DisConnect()
        {
            try
            {
                // IsConnected is cleared first, so it reads false even when Shutdown throws. The
                // finally block still disposes the socket.
                IsConnected = false;
                TcpClient?.Shutdown(SocketShutdown.Both);
                TcpClient?.Close();
            }
            catch (Exception e)
            {
                return;
            }
            finally
            {
                TcpClient?.Dispose();
            }
        }

        /// <summary>
        /// 同步方式发送消息,接收返回值
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="bytesLen"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public string SendAndReceiveMsg(string msg, int bytesLen = 1024, int timeout = 1500)
        {
            var bytes = Encoding.UTF8.GetBytes(msg);
            return SendAndReceiveMsg(bytes, bytesLen, timeout);
        }

        /// <summary>
        /// 同步方式发送Bytes,接收返回值
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="bytesLen"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public string SendAndReceiveMsg(byte[] bytes, int bytesLen = 1024, int timeout = 2100)
        {
            if (TcpClient == null)
            {
                return string.Empty;
            }

            TcpClient.ReceiveTimeout = timeout;
            TcpClient.SendTimeout = timeout;
            // A blocked send throws SocketException once SendTimeout expires; it does not return
            // 0.
            var sendRes = TcpClient.Send(bytes, SocketFlags.None);
            if (sendRes == 0)
            {
                return string.Empty;
            }

            var recByte = new byte[bytesLen];
            // This is a single read. A reply longer than bytesLen, or one split across segments,
            // comes back only in part. The rest waits in the socket for the next read.
            var bytesNum = TcpClient.Receive(recByte, SocketFlags.None);
            // 0 bytes means the peer closed the connection.
            if (bytesNum == 0)
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(recByte, 0, bytesNum);
        }

        /// <summary>
        /// 异步发送bytes,并且接收返回值
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="bytesLen"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<string> SendAndReceiveMsgAsync(byte[] bytes, int bytesLen = 1024, int timeout = 2100)
        {
            if (TcpClient == null)
            {
                return string.Empty;
            }

            // Timeouts set here stay on the socket and carry into later calls. They do not apply
            // to the async receive, which the timeout cancels (0 or less waits without limit).
            TcpClient.ReceiveTimeout = timeout;
            TcpClient.SendTimeout = timeout;
            var sendRes = await TcpClient.SendAsync(bytes, SocketFlags.None);
            if (sendRes == 0)
            {
                return string.Empty;
            }

            byte[] received = new byte[bytesLen];
            using var timeoutSource = new CancellationTokenSource(timeout > 0 ? timeout : Timeout.Infinite);
            // One read only, as in the synchronous overload, so long or split replies are cut.
            var bytesNum = await TcpClient.ReceiveAsync(received, SocketFlags.None, timeoutSource.Token);
            if (bytesNum == 0)
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(received, 0, bytesNum);
        }

        /// <summary>
        /// 异步接收数据
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="bytesLen"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<string> ReceiveMsgAsync(int timeout = 2000,
            int bytesLen = 1024, CancellationToken cancellationToken = default)
        {
            if (TcpClient == null)
            {
                return string.Empty;
            }

            TcpClient.ReceiveTimeout = timeout;
            byte[] received = new byte[bytesLen];
            // The async receive ignores ReceiveTimeout, so the timeout cancels it (0 or less waits
            // without limit). The timeout or the token ends the wait with an exception rather than
            // an empty string.
            using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            timeoutSource.CancelAfter(timeout > 0 ? timeout : Timeout.Infinite);
            var bytesNum = await TcpClient.ReceiveAsync(received, SocketFlags.None, timeoutSource.Token);
            if (bytesNum == 0)
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(received, 0, bytesNum);
        }


        /// <summary>
        /// 异步发送消息并且等待接收返回值
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="bytesLen"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<string> SendAndReceiveMsgAsync(string msg, int bytesLen = 1024,
            int timeout = 1500)
        {
            var bytes = Encoding.UTF8.GetBytes(msg);
            return await SendAndReceiveMsgAsync(bytes, bytesLen, timeout);
        }

        /// <summary>
        /// 异步发送消息,不接收返回值
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<bool> SendMsgAsync(string msg, int timeout = 1500)
        {
            if (TcpClient == null)
            {
                return false;
            }

            TcpClient.ReceiveTimeout = timeout;
            TcpClient.SendTimeout = timeout;
            var bytes = Encoding.UTF8.GetBytes(msg);

            var sent = await TcpClient.SendAsync(bytes, SocketFlags.None);
            return sent > 0;
        }

        /// <summary>
        /// 得到当前连接状态
        /// </summary>
        /// <returns></returns>
        public bool GetConnectionState()
        {
            if (TcpClient == null)
            {
                return false;
            }

            // A socket that is readable but has no data waiting means the peer has closed. Poll
            // waits up to 200 microseconds for that.
            var isConnect = TcpClient != null && TcpClient.Connected
                                              && (!TcpClient.Poll(200, SelectMode.SelectRead) ||
                                                  TcpClient.Available != 0);
            IsConnected = isConnect;
            return IsConnected;
        }


        /// <summary>
        /// 异步发送bytes
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public async Task<bool> SendMsgAsync(byte[] bytes, int timeout = 1500)
        {
            if (TcpClient == null)
            {
                return false;
            }

            TcpClient.SendTimeout = timeout;
            var sent = await TcpClient.SendAsync(bytes, SocketFlags.None);
            return sent > 0;
        }

        /// <summary>
        /// This reads synchronously until the peer closes or ReceiveTimeout expires, and returns what
        /// arrived either way. The stream is returned positioned at its end, so callers must seek to 0
        /// before reading.
        /// </summary>
        public MemoryStream? ReceiveStreamAsync(int timeout = 2000,
            int bytesLen = 1024, CancellationToken cancellationToken = default)
        {
            if (TcpClient == null)
            {
                return null;
            }

            TcpClient.ReceiveTimeout = timeout;
            byte[] received = new byte[1024];

            int bytesNum;
            var ms = new MemoryStream();

            try
            {
                while ((bytesNum = TcpClient.Receive(received)) > 0)
                {
                    ms.Write(received, 0, bytesNum);
                }
            }
            catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut)
            {
                // A peer that keeps the connection open ends the read by the timeout.
            }

            return ms;
        }
    }
}
