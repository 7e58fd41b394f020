/*
 * Hands single sends and receives straight to the socket. The default timeouts are 1500 for
 * sending and 2000 for receiving, and a receive takes at most 1024 bytes by default.
 */
using WellaVia.Cores;
using WellaVia.Utilities.Results;

namespace WellaVia.S7Coms
{
    /// <summary>
    /// S7通信核心的单向收发
    /// </summary>
    public partial class CommUnitS7
    {
        public PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500) => _socket.SendOnce(bytes, timeout);

        public PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024) => _socket.ReceiveOnce(timeout, bytesLen);
    }
}
