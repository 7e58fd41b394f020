/*
 * Defines the connect, disconnect, state check, receive and send operations for a raw TCP client,
 * with default timeouts and a default receive buffer size.
 */
namespace Prirelin.Wpf.Barcodes.Sockets
{
    /// <summary>
    /// 原始TCP客户端(扫码枪)
    /// </summary>
    public interface ITcpRawClientService
    {
        Task<bool> ConnectAsync(string ip, int port);

        void DisConnect();

        bool GetConnectionState();

        Task<string> ReceiveMsgAsync(int timeout = 2000, int bytesLen = 1024, CancellationToken cancellationToken = default);

        Task<bool> SendMsgAsync(string msg, int timeout = 1500);
    }
}
