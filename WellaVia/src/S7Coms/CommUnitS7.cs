/*
 * Keeps one TCP socket to an S7 endpoint, on port 102 unless another is given, and exchanges
 * length-framed packets over it. Open keeps retrying until its time budget runs out. Each attempt
 * replaces the socket and waits on a shared ManualResetEvent that the connect callback signals,
 * and the volatile _connectState carries the outcome back to Open. SendAndReceive holds
 * _interactiveLock for a whole request and reply, so callers on different threads cannot
 * interleave packets. It reads the reply in two steps through ReceiveFull: first a 4-byte header,
 * then the rest, whose size the header gives. Close drops the socket, and SendAndReceive then
 * reports failure until Open is called again.
 */
using WellaVia.Cores;
using WellaVia.S7Coms.S7Utils;
using WellaVia.Utilities.Exceptions;
using WellaVia.Utilities.Locks;
using WellaVia.Utilities.Results;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace WellaVia.S7Coms
{
    /// <summary>
    /// S7的通信核心
    /// </summary>
    public partial class CommUnitS7 : ICommUnit
    {
        /// <summary>
        /// S7的连接超时时间
        /// </summary>
        public int ConnectTimeout { get; set; } = 1000;

        /// <summary>
        /// Tcp的读取超时时间
        /// </summary>
        public int ReadTimeout
        {
            get { return _readTimeout; }
            // The new value is also pushed to the live socket, so a change takes effect without
            // reconnecting; Open copies the stored value onto every new socket it creates.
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

        private bool flag;

        /// <summary>
        /// PLC网络唯一的通信锁
        /// </summary>
        protected SimpleHybirdLock _interactiveLock;

        /// <summary>
        /// Open resets this before each connect attempt and the attempt's callback sets it; Open
        /// waits on it for at most ConnectTimeout milliseconds.
        /// </summary>
        private ManualResetEvent _timeoutObject = new ManualResetEvent(false);
        private int _readTimeout = 1000; //默认1000ms超时等待时间
        /// <summary>
        /// Written by the connect callback on another thread and read by Open after the wait, which
        /// is why it is volatile; it describes only the attempt just made.
        /// </summary>
        private volatile bool _connectState = false; //指示是否连接成功

        /// <summary>
        /// 当前是否在线
        /// </summary>
        public bool IsConnected
        {
            // Poll takes microseconds, so 1000 waits at most 1 ms. A socket that reports readable
            // while zero bytes are available has been closed by the peer, so that case counts as
            // offline even though Connected may still be true.
            get
            {
                // 此处判断，有时连上了设备，Socket处于假死状态，此时判断为Fasle
                return _socket != null && _socket.Connected && (!(_socket.Poll(1000, SelectMode.SelectRead) && _socket.Available == 0));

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
        public CommUnitS7(string ip, int port=102)
        {
            // Only creates the socket; no connection is made until Open is called.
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
                // With the socket disposed and set to null, IsConnected returns false and
                // SendAndReceive fails with "Socket未实例化" until Open builds a new socket.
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
                // The stopwatch limits the whole retry loop to timeout milliseconds; with timeout
                // 0 or less the loop never runs and only the final IsConnected check decides the
                // result.
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // Example: Open(3000) against a host that never answers, with ConnectTimeout 1000,
                // makes about three attempts of up to 1 s each; a connect whose callback reports
                // failure quickly gives more, shorter attempts until the 3 s have passed.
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
                        // Each attempt throws away the previous socket and starts on a fresh one,
                        // with ReadTimeout applied again.
                        _socket?.Close();
                        _socket?.Dispose();

                        _socket = null;
                        _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        _socket.ReceiveTimeout = ReadTimeout;
                        // Reset so that a signal left from the previous attempt cannot end this
                        // attempt's wait early.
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

                        // If the wait ended by timing out, _connectState is still false, so the
                        // loop goes round again while time remains.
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

                // This check also runs after a successful break, so a connection that already
                // polls as closed at this point is still reported as failed.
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
        /// Sends req as one packet and returns the complete reply, header included, in Datas; the
        /// reply's length comes from its header.
        /// </summary>
        public PrirelinResult<byte> SendAndReceive(List<byte> req, int receiveLen = 0, int errorLen = 0)
        {
            PrirelinResult<byte> result = new PrirelinResult<byte>();
            // Taken before the null check and released in finally, so every return path frees the
            // lock.
            _interactiveLock.Enter();
        
            try
            {
                if (_socket == null)
                {
                    result.IsSuccess = false;
                    result.Message = "Socket未实例化";
                    return result;
                }

                _socket.Send(req.ToArray(), 0, req.Count, SocketFlags.None);
                _socket.RaiseSent(req);
                
                // The reply starts with a 4-byte header; bytes 2 and 3 hold the total packet
                // length, header included.
                byte[] buffer = new byte[4];
                
                int countRead = ReceiveFull(buffer);
                _socket.RaiseReceived(buffer,countRead);
                
                if(countRead == 0)//没有错误但是未接收到数据，连接已断开
                {
                    result.IsSuccess = false;
                    result.Message = "未接收到响应数据";
                    return result;
                }
                if (countRead < buffer.Length)
                {
                    result.IsSuccess = false;
                    result.Message = "响应报文不完整";
                    return result;
                }
                
                // Bytes 3 and 2 are swapped before BitConverter so the big-endian field reads
                // correctly on a little-endian host. Example: header bytes 2 and 3 of 0x00 and
                // 0x1F give 31, so 27 more bytes are read as the body.
                ushort receivedDateLen = BitConverter.ToUInt16(new byte[] {buffer[3],buffer[2] }, 0);
                // A length below 4 cannot even cover the header, and the subtraction below would
                // wrap around.
                if (receivedDateLen < 4)
                {
                    result.IsSuccess = false;
                    result.Message = $"响应报文长度无效:{receivedDateLen}";
                    return result;
                }
                
                receivedDateLen -=4;
                
                byte[] body = new byte[receivedDateLen];
                countRead = ReceiveFull(body);
                _socket.RaiseReceived(body,countRead);
                if(countRead == 0)
                {
                    result.IsSuccess = false;
                    result.Message = "未接收到响应数据";
                    return result;
                }
                if (countRead < body.Length)
                {
                    result.IsSuccess = false;
                    result.Message = "响应报文不完整";
                    return result;
                }
                // Data is copied into Datas only after both reads are complete, so no partial
                // reply is added on a failure path; success keeps the result's default IsSuccess.
                result.Datas.AddRange(buffer);
                result.Datas.AddRange(body);
                
            }
            catch (Exception ex)
            {
                // Exceptions, including the SocketException raised when ReceiveTimeout expires,
                // become a failed result with the exception message.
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
        /// Loops because one Receive may return only part of the requested bytes, and stops early
        /// only when Receive returns 0, which means the peer closed the connection. Callers compare
        /// the returned count with the buffer length to tell a short read from a full one. Example:
        /// a 27-byte body arriving as 10 and then 17 bytes takes two Receive calls and returns 27.
        /// </summary>
        private int ReceiveFull(byte[] buffer)
        {
            int total = 0;
            while (total < buffer.Length)
            {
                int n = _socket.Receive(buffer, total, buffer.Length - total, SocketFlags.None);
                if (n == 0) break;
                total += n;
            }
            return total;
        }
    }
}
