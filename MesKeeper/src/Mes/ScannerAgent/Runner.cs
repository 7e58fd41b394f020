/*
 * Starts at startup from ScannerAgent.json. Each listed scanner gets a TCP client that stores
 * every barcode it reads, and an optional agent listens on a TCP port and answers a configured
 * command with the latest barcode. The shared state is _content, a single slot written by Received
 * and cleared by the agent after it sends that value. Each loop runs in the background through
 * While, which restarts it after an exception with a one second pause. When Agent.Manual is at
 * least 100, a ManualForm is also shown on the UI thread and told of each scan and each read.
 */
using System;
using System.Windows.Forms;
using Apewer;
using Mes = MesKeeper.Mes;
using MesKeeper;

namespace MesKeeper.Mes.ScannerAgent
{
    [Cron(CronCycle.Startup)]
    public class Runner
    {
        public static Runner Instance { get; private set; }
        public string Content { get { return _content; } }

        
        public Runner()
        {
            // Set first in the constructor, so it refers to the latest instance even when the
            // config fails to load.
            Instance = this;
            var json = Json.From(TextUtility.Text(StorageUtility.ReadFile(StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, "ScannerAgent.json"), true)));
            var config = json.Object<ConfigFile>();
            if (config == null) return;

            if (config.Agent != null)
            {
                Start(config.Agent);
                if (config.Agent.Manual >= 100)
                {
                    Program.Invoke(delegate ()
                    {
                        _manual = new ManualForm(config.Agent.Manual);
                        _manual.Show();
                    });
                }
            }

            if (config.Scanners.NotEmpty())
            {
                foreach (var scanner in config.Scanners)
                {
                    // Each listed scanner is started whatever its Enabled value.
                    Start(scanner);
                }
            }
        }

        private Apewer.Network.TcpServer _agent = null;
        private string _content = null;
        private ManualForm _manual = null;

        /// <summary>
        /// Holds only the latest scan. A newer barcode overwrites one that was never read. The agent
        /// clears the slot after a read unless a newer scan has come in meanwhile.
        /// </summary>
        public void Received(string text)
        {
            _content = text;
            _manual?.SetScan(text);
        }

        private void While(string target, Action action)
        {
            RuntimeUtility.InBackground(delegate ()
            {
                while(true)
                {
                    // A loop that returns normally is called again at once; only an exception adds
                    // the 1000 ms pause.
                    try { action(); }
                    catch (Exception ex)
                    {
                        Logger.Write("ScannerAgent", target, "Error", ex.GetType().Name, ex.Message);
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            });
        }

        private void Start(Scanner scanner)
        {
            While("Scanner " + scanner.IP + ":" + scanner.Port, delegate ()
            {
                var tcpScanner = new MesKeeper.Mes.TcpScanner();
                tcpScanner.Logger = Logger.Default;
                // Each TcpScanner retries its connection every 1000 ms, and a new one is made
                // whenever While restarts the loop.
                tcpScanner.RunClient(scanner.IP, scanner.Port, 1000, delegate (string ip, int port, string barcode)
                {
                    Received(barcode);
                });
            });
        }

        private void Start(Agent agent)
        {
            While("Agent " + agent.Port, delegate ()
            {
                using (var server = new Apewer.Network.TcpServer(agent.Port))
                {
                    _agent = server;
                    Logger.Write("ScannerAgent", "Agent " + agent.Port, "Listening");
                    server.Accept(delegate (System.Net.Sockets.Socket socket)
                    {
                        var ep = socket.RemoteEndPoint as System.Net.IPEndPoint;
                       
                        while(true)
                        {
                            // Reads up to 1024 bytes; an empty read with the socket still online
                            // loops again, otherwise the client is dropped.
                            var buffer = NetworkUtility.Receive(socket, 1024);
                            if (buffer.IsEmpty())
                            {
                                if (NetworkUtility.Online(socket)) continue;
                                return;
                            }
                           
                            var command = TextUtility.Text(buffer);

                            Logger.Write("ScannerAgent", "Agent " + agent.Port, "Client = " + ep.Address + ":" + ep.Port, "Command = " + command, "Content = " + _content);
                            // The whole received text must equal the command exactly; any other
                            // text is logged and ignored.
                            if (command == agent.Command)
                            {
                                var content = _content;
                                // Fallback order: the latest barcode, then the configured Empty
                                // text, then NG.
                                if (content.IsEmpty()) content = agent.Empty;
                                if (content.IsEmpty()) content = "NG";
                                try
                                {
                                    socket.Send(TextUtility.Bytes(content));
                                    Logger.Write("ScannerAgent", "Agent " + agent.Port, "Client = " + ep.Address + ":" + ep.Port, "Sent", "Content = " + content);
                                }
                                catch (Exception ex)
                                {
                                    Logger.Write("ScannerAgent", "Agent " + agent.Port, "Client = " + ep.Address + ":" + ep.Port, "Error", "Content = " + content, ex.GetType().Name, ex.Message);
                                }
                                finally
                                {
                                    // The clear runs in finally, so even a failed send drops the
                                    // barcode; when a fallback text was sent, the compare finds no
                                    // match and nothing changes.
                                    System.Threading.Interlocked.CompareExchange(ref _content, null, content);
                                    _manual?.SetRead(content);
                                }
                            }
                        }
                    });
                }
            });
        }
    }
}
