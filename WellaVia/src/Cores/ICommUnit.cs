/*
 * Splits device communication into two roles. ICommUnit is one socket that sends requests and
 * receives replies, and ICommDevice is the protocol side that holds the connection options and
 * connects or disconnects. Received bytes come back in the data list of the results.
 */
using System.Collections.Generic;
using WellaVia.Utilities.Results;

namespace WellaVia.Cores
{
    /// <summary>
    /// 通信单元：一条Socket连接上的收发
    /// </summary>
    public interface ICommUnit
    {
        bool IsConnected { get; }

        PrirelinResult<bool> Open(int timeout);

        void Close();

        /// <summary>
        /// 发送请求并接收一个响应
        /// </summary>
        PrirelinResult<byte> SendAndReceive(List<byte> req, int receiveLen = 1024, int errorLen = 0);

        /// <summary>
        /// 只发送
        /// </summary>
        PrirelinResult SendMsgc(byte[] bytes, int timeout = 1500);

        /// <summary>
        /// 只接收
        /// </summary>
        PrirelinResult<byte> ReceiveMsg(int timeout = 2000, int bytesLen = 1024);
    }

    /// <summary>
    /// 协议设备
    /// </summary>
    public interface ICommDevice
    {
        ConnectionOptions Options { get; }

        bool IsConnected { get; }

        PrirelinResult Connect(ConnectionOptions connectionOptions);

        void Disconnect();
    }
}
