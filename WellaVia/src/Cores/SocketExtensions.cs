/*
 * Adds one-shot send and receive helpers to Socket and publishes every sent or received block
 * through two static events, so a single subscriber can log the traffic of all communication
 * units. Hex formats bytes for such logs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using WellaVia.Utilities.Results;

namespace WellaVia.Cores
{
    /// <summary>
    /// 报文收发通知：通信单元每次发送、接收都会触发，可用于记录报文
    /// </summary>
    public static class SocketExtensions
    {
        /// <summary>
        /// 已发送（Socket, 发送的字节）
        /// </summary>
        public static event Action<Socket, byte[]> Sent;

        /// <summary>
        /// 已接收（Socket, 接收的字节）
        /// </summary>
        public static event Action<Socket, byte[]> Received;

        public static void RaiseSent(this Socket socket, IEnumerable<byte> bytes)
        {
            // Handlers get their own copy of the array, so later changes to the source list do not
            // affect it; with no subscribers nothing happens.
            Sent?.Invoke(socket, bytes.ToArray());
        }

        public static void RaiseReceived(this Socket socket, byte[] buffer, int count)
        {
            // Only the first count bytes are passed on, not the unused rest of the buffer.
            Received?.Invoke(socket, buffer.Take(count).ToArray());
        }

        /// <summary>
        /// 只发送一次
        /// </summary>
        internal static PrirelinResult SendOnce(this Socket socket, byte[] bytes, int timeout)
        {
            try
            {
                // The timeout stays set on the socket after this call. A null socket fails inside
                // the try and comes back as a failed result.
                socket.SendTimeout = timeout;
                socket.Send(bytes);
                socket.RaiseSent(bytes);
                return new PrirelinResult();
            }
            catch (Exception ex)
            {
                return new PrirelinResult(false, ex.Message);
            }
        }

        /// <summary>
        /// 只接收一次，最多bytesLen个字节
        /// </summary>
        internal static PrirelinResult<byte> ReceiveOnce(this Socket socket, int timeout, int bytesLen)
        {
            try
            {
                byte[] buffer = new byte[bytesLen];
                socket.ReceiveTimeout = timeout;
                // A single Receive returns whatever has arrived, up to bytesLen bytes, so one call
                // may deliver only part of a message. A closed peer gives a count of 0 and a
                // success with no data.
                int count = socket.Receive(buffer);
                socket.RaiseReceived(buffer, count);
                var result = new PrirelinResult<byte>();
                result.Datas.AddRange(buffer.Take(count));
                return result;
            }
            catch (Exception ex)
            {
                return new PrirelinResult<byte>(false, ex.Message);
            }
        }

        /// <summary>
        /// 十六进制文本，例如 "01 0A"
        /// </summary>
        public static string Hex(this byte[] bytes, string separator)
        {
            return string.Join(separator, (bytes ?? new byte[0]).Select(m => m.ToString("X2")));
        }
    }
}
