// Stand-in for Apewer's TCP client and server (Apewer.Network), written from the callers in WellaVia and MesKeeper.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Apewer.Network
{

    /// <summary>TCP client that connects inside its constructor and throws when it cannot.</summary>
    public class TcpClient : IDisposable
    {

        private Socket _socket;

        public TcpClient(string ip, int port, int timeout) : this(new IPEndPoint(IPAddress.Parse(ip), port), timeout) { }

        public TcpClient(IPEndPoint remote, int timeout)
        {
            if (remote == null) throw new ArgumentNullException(nameof(remote));
            _socket = new Socket(remote.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                var result = _socket.BeginConnect(remote, null, null);
                if (!result.AsyncWaitHandle.WaitOne(timeout > 0 ? timeout : Timeout.Infinite))
                    throw new SocketException((int)SocketError.TimedOut);
                _socket.EndConnect(result);
            }
            catch
            {
                _socket.Close();
                throw;
            }
        }

        public Socket Socket { get => _socket; }

        public EndPoint RemoteEndPoint { get => _socket?.RemoteEndPoint; }

        public bool Online { get => NetworkUtility.Online(_socket); }

        /// <summary>Sends all bytes.</summary>
        public void Send(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 1) return;
            _socket.Send(bytes);
        }

        /// <summary>Receives at most maxLength bytes; empty when the peer closed. A receive timeout throws.</summary>
        public byte[] Receive(int maxLength = 1024)
        {
            var buffer = new byte[maxLength > 0 ? maxLength : 1024];
            var count = _socket.Receive(buffer);
            if (count == buffer.Length) return buffer;
            var result = new byte[count];
            Array.Copy(buffer, result, count);
            return result;
        }

        public void Dispose()
        {
            var socket = _socket;
            if (socket == null) return;
            try { if (socket.Connected) socket.Shutdown(SocketShutdown.Both); } catch { }
            socket.Close();
        }

    }

    /// <summary>TCP server that listens from its constructor; Accept blocks and runs each connection on its own thread.</summary>
    public class TcpServer : IDisposable
    {

        private Socket _listener;
        private bool _disposed;

        public TcpServer(int port) : this(new IPEndPoint(IPAddress.Any, port)) { }

        public TcpServer(IPEndPoint local)
        {
            _listener = new Socket(local.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                _listener.Bind(local);
                _listener.Listen(100);
            }
            catch
            {
                _listener.Close();
                throw;
            }
            Port = ((IPEndPoint)_listener.LocalEndPoint).Port;
        }

        public int Port { get; private set; }

        /// <summary>Accepts connections until the server is disposed; each socket is closed when its handler returns.</summary>
        public void Accept(Action<Socket> handler)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));
            while (true)
            {
                Socket socket;
                try { socket = _listener.Accept(); }
                catch (Exception) when (_disposed) { return; }
                var thread = new Thread(() =>
                {
                    try { handler(socket); }
                    catch (Exception ex) { Logger.Write("TcpServer", Port, ex.GetType().Name, ex.Message); }
                    finally { socket.Close(); }
                });
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public void Dispose()
        {
            _disposed = true;
            _listener.Close();
        }

    }

}
