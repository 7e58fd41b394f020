/*
 * Talks Modbus TCP over one socket. Open connects with a timeout, SendAndReceive writes a request
 * and reads back exactly one response frame, and Close drops the socket. A lock around each
 * request-and-response pair keeps concurrent callers from reading each other's replies. SendAsync
 * runs the same exchange on a thread-pool task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using WellaVia.Cores;
using WellaVia.Utilities.Locks;
using WellaVia.Utilities.Results;

namespace WellaVia.ModbusComs.ModbusUtil
{
    /// <summary>
    /// Modbus Tcp的通信单元：一次请求接收一个完整的MBAP帧
    /// </summary>
    public class CommUnitModbusTcp : ICommUnit
    {
        private readonly ConnectionOptions _options;
        private readonly SimpleHybirdLock _interactiveLock = new SimpleHybirdLock();
        private Socket _socket;

        public CommUnitModbusTcp(ConnectionOptions options)
        {
            _options = options;
        }

        /// <summary>
        /// Poll waits up to 1 ms. A socket that is readable but has no bytes available means the
        /// peer has closed, so a half-dead connection counts as disconnected.
        /// </summary>
        public bool IsConnected => _socket != null && _socket.Connected && !(_socket.Poll(1000, SelectMode.SelectRead) && _socket.Available == 0);

        public PrirelinResult<bool> Open(int timeout)
        {
            if (IsConnected)
            {
                return PrirelinResult.CreateSuccessResult(true);
            }
            // Drops any stale socket before creating a new one.
            Close();
            // ReadTimeout is used for both receiving and sending, so an operation blocked longer
            // than that throws and becomes a failed result.
            var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp) { ReceiveTimeout = _options.ReadTimeout, SendTimeout = _options.ReadTimeout };
            try
            {
                IAsyncResult connect = socket.BeginConnect(_options.Ip, _options.Port, null, null);
                // BeginConnect with WaitOne gives a connect timeout; when it expires, the pending
                // socket is closed and a failure is returned.
                if (!connect.AsyncWaitHandle.WaitOne(timeout))
                {
                    socket.Close();
                    return PrirelinResult.CreateFailedResult<bool>($"连接{_options.Ip}:{_options.Port}超时");
                }
                socket.EndConnect(connect);
                // _socket is set only after the connect completes, so a failed attempt leaves the
                // unit closed.
                _socket = socket;
                return PrirelinResult.CreateSuccessResult(true);
            }
            catch (Exception ex)
            {
                socket.Close();
                return PrirelinResult.CreateFailedResult<bool>($"连接{_options.Ip}:{_options.Port}失败:{ex.Message}");
            }
        }

        public void Close()
        {
            _socket?.Close();
            _socket = null;
        }

        /// <summary>
        /// 发送请求，接收6字节报文头和其后长度字段所指的字节，返回整个帧
        /// </summary>
        public PrirelinResult<byte> SendAndReceive(List<byte> req, int receiveLen = 1024, int errorLen = 0)
        {
            _interactiveLock.Enter();
            try
            {
                if (_socket == null)
                {
                    return PrirelinResult.CreateFailedResult<byte>("Socket未连接");
                }
                _socket.Send(req.ToArray());
                _socket.RaiseSent(req);
                byte[] header = ReceiveFull(6);
                var result = new PrirelinResult<byte>();
                // Bytes 4 and 5 of the 6-byte header hold the count of bytes that follow. For
                // example, a header ending in 00 05 reads 5 more bytes and returns all 11.
                result.Datas.AddRange(header.Concat(ReceiveFull(header[4] << 8 | header[5])));
                return result;
            }
            catch (Exception ex)
            {
                return PrirelinResult.CreateFailedResult<byte>(ex.Message);
            }
            finally
            {
                _interactiveLock.Leave();
            }
        }

        private byte[] ReceiveFull(int length)
        {
            byte[] buffer = new byte[length];
            for (int total = 0; total < length;)
            {
                int count = _socket.Receive(buffer, total, length - total, SocketFlags.None);
                if (count == 0)
                {
                    // Receive returning 0 means the peer closed; throwing here turns that into a
                    // failed result in SendAndReceive.
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                total += count;
            }
            _socket.RaiseReceived(buffer, length);
            return buffer;
        }

        /// <summary>
        /// 在后台发送请求，收到响应后回调
        /// </summary>
        public void SendAsync(List<byte> req, Action<PrirelinResult<byte>> onReply)
        {
            // The callback runs on the pool thread, not on the caller's thread.
            Task.Run(() => onReply(SendAndReceive(req)));
        }

        public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500) => _socket.SendOnce(bytes, timeout);

        public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024) => _socket.ReceiveOnce(timeout, bytesLen);
    }
}
