/*
 * Wraps one raw TCP socket for request/response, send-only and receive-only exchanges. Open
 * reconnects in a loop within a time budget. Each attempt replaces the socket and waits on a
 * ManualResetEvent that the connect callback signals, and _connectState carries the outcome back.
 * SendAndReceive and SendMsgc run under _interactiveLock, so their use of the socket does not
 * overlap between threads; ReceiveMsg reads without taking the lock. Replies are not framed: each
 * receive returns whatever a single Receive call delivers, up to the buffer size.
 */
using WellaVia.Cores;
using WellaVia.Utilities.Locks;
using WellaVia.Utilities.Results;
using System.Net;
using System.Net.Sockets;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.Linq;
namespace WellaVia.TcpComs
{
    /// <summary>
    /// Tcp通信核心
    /// </summary>
    public partial class CommUnitTcp : ICommUnit
    {
        /// <summary>
        /// Tcp的连接超时时间
        /// </summary>
        public int ConnectTimeout { get; set; } = 1000;

        /// <summary>
        /// Tcp的读取超时时间
        /// </summary>
        public int ReadTimeout
        {
            // The setter stores the value and pushes it to the live socket. ReceiveMsg later
            // overwrites the socket's ReceiveTimeout with its own argument, so the two can differ
            // until this is set again or Open creates a new socket.
            get { return _readTimeout; }
            set
            {
                _readTimeout = value;
                if (_socket != null)
                    _socket.ReceiveTimeout = value;
            }
        }

        private string IP { get; set; }
        public int Port { get; set; }
        private Socket _socket;

        /// <summary>
        /// Tcp网络唯一的通信锁
        /// </summary>
        protected SimpleHybirdLock _interactiveLock;

        /// <summary>
        /// Open resets this before each attempt; the connect callback sets it, and Open waits on it
        /// for at most ConnectTimeout milliseconds.
        /// </summary>
        private ManualResetEvent _timeoutObject = new ManualResetEvent(false);
        private bool flag;
        private int _readTimeout = 1000; //默认1000ms超时等待时间
        /// <summary>
        /// Written by the connect callback on another thread and read by Open after the wait, which
        /// is why it is volatile.
        /// </summary>
        private volatile bool _connectState = false; //指示是否连接成功


        /// <summary>
        /// 当前是否在线
        /// </summary>
        public bool IsConnected
        {
            // Poll's timeout is in microseconds, so 200 waits at most 0.2 ms. A socket that is
            // readable with nothing available has been closed by the peer and counts as offline.
            get
            {
                // 此处判断，有时连上了设备，Socket处于假死状态，此时判断为Fasle
                return _socket != null && _socket.Connected && (!(_socket.Poll(200, SelectMode.SelectRead) && _socket.Available == 0));

            }
        }

        /// <summary>
        /// 本地终结点
        /// </summary>
        public EndPoint LocalEndPoint
        {
            get
            {
                return _socket?.LocalEndPoint;
            }
        }

        /// <summary>
        /// 实例化TCP网络通讯
        /// </summary>
        /// <param name="ip">Ip地址</param>
        /// <param name="port">端口</param>
        public CommUnitTcp(string ip, int port=102)
        {
            // The default port 102 applies only when the caller leaves it out; TcpClient always
            // passes the configured port.
            _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            _socket.ReceiveTimeout = ReadTimeout;
            this.IP = ip;
            this.Port = port;
            _interactiveLock = new SimpleHybirdLock();
        }

        /// <summary>
        /// 关闭Tcp连接
        /// </summary>
        public void Close()
        {
            flag = false;
            if (_socket != null)
            {
                // After this the socket is null: IsConnected is false, and the send and receive
                // methods fail until Open creates a new socket.
                _socket.Dispose();
                _socket = null;
            }
        }

        /// <summary>
        /// 开启Tcp连接
        /// </summary>
        /// <returns></returns>
        public PrirelinResult<bool> Open(int timeout)
        {
            PrirelinResult<bool> res = new PrirelinResult<bool> { IsSuccess = false };
            try
            {
                // The whole retry loop is limited to timeout milliseconds, while each single
                // attempt waits at most ConnectTimeout; with timeout 0 or less no attempt is made.
                Stopwatch sw = new Stopwatch();
                sw.Start();

                while (sw.ElapsedMilliseconds < timeout)
                {
                    // A socket that is already live returns success without reconnecting.
                    if (IsConnected)
                    {
                        res.IsSuccess = true;
                        return res;
                    }

                    try
                    {
                        // Each attempt starts on a fresh socket, with ReadTimeout applied again.
                        _socket?.Close();
                        _socket?.Dispose();

                        _socket = null;
                        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        _socket.ReceiveTimeout = ReadTimeout;
                        // Reset so that a signal left from the previous attempt cannot end this
                        // wait early.
                        _timeoutObject.Reset();
                        _socket.BeginConnect(IP, Port, callback =>
                        {
                            // A late callback of an attempt whose socket was replaced leaves the
                            // new attempt's event and flag alone.
                            if (callback.AsyncState != _socket) return;
                            _connectState = false; // 连接失败
                            if (callback.AsyncState is Socket socket)
                            {
                                _connectState = socket.Connected; // 可能不成功，所以使用_connectSate进行判断
                                if (socket.Connected)
                                {
                                    socket.EndConnect(callback);
                                }
                            }

                            _timeoutObject.Set(); // 通知主线程，连接完毕
                        }, _socket);

                        // 使用ManualResetEvent，阻塞主线程，等待超时判断
                        _timeoutObject.WaitOne(ConnectTimeout, false);

                        // A wait that ended by timing out leaves _connectState false, and the loop
                        // tries again while time remains. Example: Open(2000) against a silent
                        // host with ConnectTimeout 1000 gives about two attempts.
                        if (_connectState)
                        {
                            res.IsSuccess = true;
                            break;
                        }
                    }
                    catch (SocketException e)
                    {
                        _ = e.ErrorCode; // 10061 由于系统拒绝
                        // An exception while starting an attempt ends Open at once with its
                        // message; there is no retry.
                        res.IsSuccess = false;
                        res.Message = e.Message;
                        return res;
                    }
                    catch (Exception ex)
                    {
                        res.IsSuccess = false;
                        res.Message = ex.Message;
                        return res;
                    }
                } // end sw

                // This check also runs after a successful break, so a connection that polls as
                // closed at this point is reported as failed.
                if (!IsConnected)
                {
                    res.IsSuccess = false;
                    res.Message = "网络连接失败";
                    return res;
                }
            }
            catch (Exception ex)
            {
                res.IsSuccess = false;
                res.Message = ex.Message;
            }
            return res;
        }

        /// <summary>
        /// 发送报文并接收报文
        /// </summary>
        /// <param name="req">发送的报文信息</param>
        /// <param name="receiveLen">接收缓冲区的长度</param>
        /// <param name="errorLen">确认消息失败时的数据长度</param>
        /// <returns></returns>
        public PrirelinResult<byte> SendAndReceive(List<byte> req, int receiveLen = 1024, int errorLen = 0)
        {
            PrirelinResult<byte> result = new PrirelinResult<byte>();
            // Held across the send and the receive so that no other thread can send between this
            // request and its reply; released in finally.
            _interactiveLock.Enter();
          
            try
            {
                _socket.Send(req.ToArray(), 0, req.Count, SocketFlags.None);
                _socket.RaiseSent(req);
                // One Receive returns whatever has arrived, up to receiveLen bytes. A reply split
                // across segments comes back partial, and bytes beyond receiveLen stay in the
                // socket for the next read. Example: with the default 1024 and a 1500-byte reply,
                // at most 1024 bytes are returned here.
                byte[] data = new byte[receiveLen];
                int countRead = _socket.Receive(data, SocketFlags.None);

                if (countRead == 0)//没有错误但是未接收到数据，连接已断开
                {
                    result.IsSuccess = false;
                    result.Message = "未接收到响应数据";
                    return result;
                }

                // Only the countRead bytes actually received are copied, not the whole buffer.
                result.Datas.AddRange(data.Take(countRead));
            }
            catch (Exception ex)
            {
                // Receive timeouts, and a null socket after Close, end up here as a failed result
                // carrying the exception message.
                result.IsSuccess = false;
                result.Message = ex.Message;
            }
            finally
            {
                _interactiveLock.Leave();
            }
            return result;
        }

        /// <summary>
        /// 只发送信息,不接收数据
        /// </summary>
        /// <param name="bytes">发送的字节数组</param>
        /// <param name="timeout">超时时间</param>
        /// <returns></returns>
        public PrirelinResult SendMsgc(byte[] bytes,int timeout=1500)
        {
            PrirelinResult prirelinResult = new PrirelinResult();
            prirelinResult.IsSuccess = true;
            // Uses the same lock as SendAndReceive, so this send cannot fall between another
            // thread's request and its reply.
            _interactiveLock.Enter();
            try
            {
                int len = _socket.Send(bytes, 0, bytes.Length, SocketFlags.None);
                _socket.RaiseSent(bytes);
                // The count Send returns is compared with the array length, and any shortfall is
                // reported as a failure that gives both numbers.
                if (len != bytes.Length)
                {
                    prirelinResult.IsSuccess = false;
                    prirelinResult.Message = $"发送数据长度为:{len}，不等于需要发送的长度:{bytes.Length}";
                    return prirelinResult;
                }
            }
            catch (Exception ex)
            {
                prirelinResult.IsSuccess = false;
                prirelinResult.Message = ex.Message;
                return prirelinResult;

            }
            finally
            {
                _interactiveLock.Leave();
            }

            return prirelinResult;

        }


        /// <summary>
        /// 接收数据
        /// </summary>
        /// <param name="timeout">超时时间</param>
        /// <param name="bytesLen">设置数组的长度</param>
        /// <returns></returns>
        public PrirelinResult<byte> ReceiveMsg(int timeout=2000,int bytesLen=1024)
        {
            PrirelinResult<byte> prirelinResult = new PrirelinResult<byte>();
            byte[] bytes = new byte[bytesLen];
            if (_socket == null)
            {
                // With no socket, the method pauses through Extensions.Sleep(1000) before it
                // reports the failure.
                Extensions.Sleep(1000);
                prirelinResult.IsSuccess = false;
                prirelinResult.Message = "Socket未初始化";
                return prirelinResult;
            }
            else
            {
                // This timeout stays on the socket after the call and also applies to later
                // receives in SendAndReceive.
                _socket.ReceiveTimeout = timeout;
                int len;
                try
                {
                    len = _socket.Receive(bytes, SocketFlags.None);
                }
                catch (Exception ex)
                {
                    prirelinResult.IsSuccess = false;
                    prirelinResult.Message = ex.Message;
                    return prirelinResult;
                }
                // A Receive that returns 0 bytes means the peer closed the connection.
                if(len == 0)
                {
                    prirelinResult.IsSuccess = false;
                    prirelinResult.Message = "获取的数据为空";
                    return prirelinResult;
                }


                // Only the len bytes that were received are returned.
                prirelinResult.Datas.AddRange(bytes.Take(len));

            }

            return prirelinResult;

        }



    }

}
