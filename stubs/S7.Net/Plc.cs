// Stand-in for the S7netplus package (S7.Net), written from its one caller (Prirelin.Wpf.Barcodes's
// ProjectConfigModel.ConnectPlc): a controller that opens a TCP connection to its address and port.
using System.Net.Sockets;

namespace S7.Net
{
    public enum CpuType
    {
        S71500 = 40,
    }

    public class Plc
    {
        private readonly string _ip;
        private readonly int _port;
        private TcpClient? _client;

        /// <summary>The CPU type, rack and slot matter only to the S7 handshake, which this stand-in does not make.</summary>
        public Plc(CpuType cpu, string ip, int port, short rack, short slot)
        {
            _ip = ip;
            _port = port;
        }

        /// <summary>True while the connection made by Open is up.</summary>
        public bool IsConnected => _client?.Connected ?? false;

        /// <summary>Connects to the controller; throws when it cannot be reached.</summary>
        public void Open()
        {
            Close();
            _client = new TcpClient();
            _client.Connect(_ip, _port);
        }

        public void Close()
        {
            _client?.Dispose();
            _client = null;
        }
    }
}
