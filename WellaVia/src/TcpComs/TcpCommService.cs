/*
 * Provides TCP send and receive on top of an Apewer.Network.TcpClient, both as direct calls and as
 * tasks that carry UTF-8 text. Connect checks the IP and port and keeps a client that is already
 * online; otherwise it disposes the old client and creates a new one, turning any exception into a
 * failed result. SendMsgc and ReceiveMsg set the socket's send or receive timeout on each call
 * before using the socket. The async wrappers run those same two methods inside a started Task.
 * Dispose disconnects on the first call only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Apewer.Network;
using WellaVia.Cores;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using WellaVia.Utilities.Results;

namespace WellaVia.TcpComs
{
    /// <summary>
    /// 基于Tcp协议的通信的读写服务类
    /// </summary>
    [ProtocolType(Utilities.ComTypes.ProtocolType.Tcp)]
    public class TcpCommService : CommReadWrite, ITcpCommService
    {
        private bool _disposed;
        public ConnectionOptions Options { get;private set; }
        /// <summary>
        /// Set by Connect; Disconnect disposes it but leaves the reference in place.
        /// </summary>
        internal Apewer.Network.TcpClient Tcp { get; private set; }

        /// <summary>
        /// 当前是否在线
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return Tcp != null && Tcp.Online;
            }
        }
        public TcpCommService()
        {

        }
       
        /// <summary>
        /// Only the first call disconnects; _disposed turns every later call into a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    Disconnect();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// 重写IDisposable接口的Dispose方法
        /// </summary>
        public void Dispose()
        {
            // 调用虚拟Dispose方法
            Dispose(true);
            // 禁止垃圾回收器调用析构函数，因为我们手动清理了资源
            GC.SuppressFinalize(this);
        }


        /// <summary>
        /// 连接
        /// </summary>
        /// <param name="connectionOptions">连接参数</param>
        /// <returns>连接结果</returns>
        public PrirelinResult Connect(ConnectionOptions connectionOptions)
        {
            PrirelinResult result = new PrirelinResult();

            Options = connectionOptions;
            // 检查IP是否合法
            if (string.IsNullOrEmpty(Options.Ip) || !IPAddress.TryParse(Options.Ip, out _))
            {
                result.IsSuccess = false;
                result.Message = "Ip[" + Options.Ip + "]为空或者格式不正确";
                return result;
            }
            // 检查Port是否合法
            if (Options.Port < 0 || Options.Port > 65535)
            {
                result.IsSuccess = false;
                result.Message = $"Port[{Options.Port}]不正确";
                return result;
            }

            // An online client is kept and the new options are stored without being applied.
            if (IsConnected)
            {
                result.IsSuccess = true;
                result.Message = $"Tcp【{Options.Ip}:{Options.Port}】的连接已经在线，不需要重复连接";
                return result;
            }

            try
            {
                // The Apewer client connects inside its constructor using a fixed 1000 ms timeout,
                // so Options.ConnectTimeout is not used on this path. A previous client that went
                // offline is disposed first.
                Tcp?.Dispose();
                Tcp = new Apewer.Network.TcpClient(Options.Ip, Options.Port, 1000);
                return new PrirelinResult(true, $"TCP client {Options.Ip}:{Options.Port} connected.");
            }
            catch (Exception ex)
            {
                // Any exception from disposing or constructing the client becomes a failed result
                // naming the exception type and message.
                return new PrirelinResult(false, $"Connect failed. <{ex.GetType().Name}> {ex.Message}");
            }
        }

        public void Disconnect()
        {
            Tcp?.Dispose();
        }

        /// <summary>
        /// 发送报文
        /// </summary>
        /// <param name="bytes">发送的字节数组</param>
        /// <param name="timeout">发送超时时间</param>
        /// <returns></returns>
        public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500)
        {
            if (this.Tcp == null) return new PrirelinResult(false, "TcpComm.Send [ERROR] Tcp is null.");
            try
            {
                // A timeout of 0 or less falls back to 1500 ms; the value stays on the socket and
                // applies to later sends as well.
                this.Tcp.Socket.SendTimeout = timeout > 0 ? timeout : 1500;
                this.Tcp.Send(bytes);
                // On success the message lists the sent bytes, formatted through Hex(" ").
                return new PrirelinResult(true, $"TcpComm.Send [{this.Tcp.RemoteEndPoint}] TX: {bytes.Hex(" ")}");
            }
            catch (Exception ex)
            {
                return new PrirelinResult(false, $"TcpComm.Send [{this.Tcp.RemoteEndPoint}] <{ex.GetType().Name}> {ex.Message}");
            }
        }

        /// <summary>
        /// 接收报文
        /// </summary>
        /// <returns></returns>
        public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024)
        {
            if (this.Tcp == null) return new PrirelinResult<byte>(false, "TcpComm.Receive [ERROR] Tcp is null.");
            try
            {
                // A timeout of 0 or less falls back to 2000 ms; bytesLen is passed to Receive
                // unchanged.
                this.Tcp.Socket.ReceiveTimeout = timeout > 0 ? timeout : 2000;
                byte[] bytes = this.Tcp.Receive(bytesLen);
                var res = new PrirelinResult<byte>(true, $"TcpComm.Receive [{this.Tcp.RemoteEndPoint}] RX: {bytes.Hex(" ")}");
                res.Datas.AddRange(bytes);
                return res;
            }
            catch (Exception ex)
            {
                // A receive timeout counts as success with no data and a "TimedOut" message, so
                // callers must check Datas.Count and not only IsSuccess to know whether anything
                // arrived; every other exception is a failure.
                if (ex is SocketException sktex && sktex.SocketErrorCode == SocketError.TimedOut) return new PrirelinResult<byte>(true, $"TcpComm.Receive [{this.Tcp.RemoteEndPoint}] TimedOut");
                else return new PrirelinResult<byte>(false, $"TcpComm.Receive [{this.Tcp.RemoteEndPoint}] <{ex.GetType().Name}> {ex.Message}");
            }
        }

        public override Task<PrirelinResult> SendMsgAsync(string msg, int timeout = 1500)
        {
            // The task is created unstarted and then started with Start, so the caller gets back a
            // task that is already running SendMsgc.
            Task<PrirelinResult> task = new Task<PrirelinResult>(() => {
                // The string is sent as its UTF-8 bytes; no terminator or length prefix is added.
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(msg);
                return this.SendMsgc(bytes, timeout);
            });
            // Exceptions thrown outside SendMsgc's own try, such as a null msg, fault the returned
            // task instead of producing a failed result.
            task.Start();
            return task;
        }

        public override Task<PrirelinResult<string>> ReceiveMsgAsync(int timeout = 2000, int bytesLen = 1024, CancellationToken cancellationToken = default)
        {
            Task<PrirelinResult<string>> task = new Task<PrirelinResult<string>>(() => {
                var received = this.ReceiveMsg(timeout, bytesLen);
                if (received.IsSuccess)
                {
                    PrirelinResult<string> res = new PrirelinResult<string>(true, received.Message);
                    // Content is set only when bytes arrived; a timed-out receive gives a
                    // successful result with Content left unset and the "TimedOut" message.
                    if (received.Datas.Count > 0) res.Content = System.Text.Encoding.UTF8.GetString(received.Datas.ToArray());
                    return res;
                }
                else
                {
                    // A failed receive passes its message on and leaves Content unset.
                    return new PrirelinResult<string>(false, received.Message);
                }
            });
            task.Start();
            return task;
        }
    }
}
