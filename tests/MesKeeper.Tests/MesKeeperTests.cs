using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

// A started program takes any other running MesKeeper.exe for a previous instance and exits, so the
// test classes that start one run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MesKeeper.Tests
{
    /// <summary>
    /// The program copied to a folder of its own with a Config.json on free ports, started as the README
    /// starts it (mono MesKeeper.exe --port=N): first on a busy port, then on a free one, which serves the tests.
    /// </summary>
    public sealed class Station : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "meskeeper-" + Guid.NewGuid().ToString("n"));
        public readonly int Port = FreePort(), SocketPort = FreePort(), MutexPort = FreePort(), BusyPort;
        public readonly string BusyOutput;
        public readonly Process Program;

        public Station()
        {
            // No AutoVisit/ScannerAgent/EapSorting/EapEmulator settings here: their crons must let the start go on.
            Copy(Folder, MutexPort, SocketPort);
            Directory.CreateDirectory(Path.Combine(Folder, "static", "docs"));
            File.WriteAllText(Path.Combine(Folder, "static", "index.html"), "<h1>MesKeeper</h1>");
            File.WriteAllText(Path.Combine(Folder, "static", "docs", "a.txt"), "static text");

            var busy = new TcpListener(IPAddress.Loopback, 0);
            busy.Start();
            BusyPort = ((IPEndPoint)busy.LocalEndpoint).Port;
            var output = new StringBuilder();
            using (var first = Start("--port=" + BusyPort, output))
            {
                Wait(() => Text(output).Contains("已被使用"));
                if (!first.HasExited) first.Kill();
                first.WaitForExit(10000);
            }
            busy.Stop();
            BusyOutput = Text(output);

            Program = Start("--port=" + Port, new StringBuilder());
            Wait(() => Answers(Port, "/mes/info"));
        }

        /// <summary>Copies the program into the folder, with a Config.json on the given ports.</summary>
        public static void Copy(string folder, int webPort, int socketPort)
        {
            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => !f.EndsWith(".json")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(folder, "Config.json"), $"{{\"listenAll\":false,\"webPort\":{webPort},\"webSocketPort\":{socketPort}}}");
        }

        /// <summary>Starts the program in the folder as the README does (mono MesKeeper.exe, MONO_IOMAP=all), with more environment as NAME=value.</summary>
        public static Process Launch(string folder, string args, StringBuilder output, params string[] environment)
        {
            var info = new ProcessStartInfo("mono", "MesKeeper.exe " + args) { WorkingDirectory = folder, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            foreach (var pair in environment) info.EnvironmentVariables[pair.Substring(0, pair.IndexOf('='))] = pair.Substring(pair.IndexOf('=') + 1);
            var process = new Process { StartInfo = info };
            process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>Ends the program and removes its folder.</summary>
        public static void Stop(Process program, string folder)
        {
            try { program.Kill(); program.WaitForExit(5000); } catch (InvalidOperationException) { }
            program.Dispose();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        public static string Get(int port, string path, string json = null)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                if (json == null) return client.DownloadString($"http://127.0.0.1:{port}{path}");
                client.Headers[HttpRequestHeader.ContentType] = "application/json";
                return client.UploadString($"http://127.0.0.1:{port}{path}", json);
            }
        }

        /// <summary>True once the program answers the path.</summary>
        public static bool Answers(int port, string path)
        {
            try { Get(port, path); return true; } catch (WebException) { return false; }
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string Text(StringBuilder output) { lock (output) return output.ToString(); }

        public static bool Wait(Func<bool> done, int timeout = 20000)
        {
            for (var end = DateTime.Now.AddMilliseconds(timeout); !done(); Thread.Sleep(100))
                if (DateTime.Now > end) return false;
            return true;
        }

        public Process Start(string args, StringBuilder output) => Launch(Folder, args, output);

        public string Get(string path) => Get(Port, path);

        public JObject Json(string path) => JObject.Parse(Get(path));

        public void Dispose() => Stop(Program, Folder);
    }

    public class MesKeeperTests : IClassFixture<Station>
    {
        private readonly Station _station;

        public MesKeeperTests(Station station) { _station = station; }

        [Fact]
        public async Task Start_WritesLog_ServesChosenPort_RefusesBusyPort_SecondStartCallsMutexAndExits()
        {
            Assert.Contains($"端口 {_station.BusyPort} 已被使用", _station.BusyOutput);
            Assert.DoesNotContain("Listening", _station.BusyOutput);

            var log = File.ReadAllText(Directory.GetFiles(Path.Combine(_station.Folder, "logs"), "*.log").Single());
            Assert.Contains($"已经选择端口 {_station.Port}", log);
            Assert.Contains($"http://127.0.0.1:{_station.Port}/ | Listening", log);
            Assert.False(_station.Program.HasExited);

            // The second start calls /api/mutex on Config.json's webPort (a peer here), then exits.
            var peer = new TcpListener(IPAddress.Loopback, _station.MutexPort);
            peer.Start();
            try
            {
                var output = new StringBuilder();
                using (var second = _station.Start("", output))
                {
                    var accept = peer.AcceptSocketAsync();
                    Assert.Same(accept, await Task.WhenAny(accept, Task.Delay(20000)));
                    using (var socket = await accept)
                    {
                        var buffer = new byte[1024];
                        var request = Encoding.ASCII.GetString(buffer, 0, socket.Receive(buffer));
                        Assert.StartsWith("GET /api/mutex ", request);
                        socket.Send(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                    }
                    Assert.True(second.WaitForExit(20000));
                    Assert.False(_station.Program.HasExited);
                }
            }
            finally { peer.Stop(); }
        }

        [Fact]
        public void MesInfo_ReportsClockProgramAndEnvironment()
        {
            var reply = _station.Json("/Mes/Info");
            Assert.Equal("ok", (string)reply["status"]);
            var data = reply["data"];
            var stamp = (long)data["clock"]["stamp"];
            Assert.InRange(stamp, DateTimeOffset.UtcNow.AddMinutes(-1).ToUnixTimeMilliseconds(), DateTimeOffset.UtcNow.AddMinutes(1).ToUnixTimeMilliseconds());
            Assert.Equal(_station.Program.Id, (int)data["program"]["pid"]);
            Assert.EndsWith("MesKeeper.exe", (string)data["program"]["exePath"]);
            Assert.Equal(Environment.ProcessorCount, (int)data["environment"]["cpus"]);
            Assert.Equal(Environment.MachineName, (string)data["environment"]["machine"]);
        }

        [Fact]
        public void Cache_WritesAndReadsEachType_AsJsonAndPlainText_AndRefusesUnsafeKeys()
        {
            var cases = new[]
            {
                new[] { "Bytes", "01%20ab%20FF", "01 AB FF" }, new[] { "String", "hello%20world", "hello world" },
                new[] { "Boolean", "true", "True" }, new[] { "Int16", "-12", "-12" }, new[] { "Int32", "123456", "123456" },
                new[] { "Int64", "-9000000000", "-9000000000" }, new[] { "UInt16", "65535", "65535" },
                new[] { "UInt32", "4000000000", "4000000000" }, new[] { "UInt64", "18000000000000000000", "18000000000000000000" },
                new[] { "Single", "1.5", "1.5" }, new[] { "Double", "-2.25", "-2.25" },
            };
            foreach (var c in cases)
            {
                var key = "key_" + c[0];
                Assert.Equal("ok", (string)_station.Json($"/cache/write{c[0].ToLower()}?key={key}&value={c[1]}")["status"]);
                var data = _station.Json($"/cache/read{c[0].ToLower()}?key={key}")["data"];
                Assert.Equal(key, (string)data["key"]);
                Assert.Equal(c[2], data["value"].Type == JTokenType.Boolean ? ((bool)data["value"] ? "True" : "False") : (string)data["value"]);
                Assert.Equal(c[2], _station.Get($"/cache/read{c[0].ToLower()}?key={key}&format=plain"));
            }

            foreach (var key in new[] { "..%2Fescape", "a%2Fb", "%2E%2E" })
            {
                var reply = _station.Json($"/cache/writestring?key={key}&value=x");
                Assert.Equal("error", (string)reply["status"]);
                Assert.Equal("键中含有不允许的字符。", (string)reply["message"]);
            }
            Assert.False(File.Exists(Path.Combine(_station.Folder, "data", "escape")));
        }

        [Fact]
        public void UnmatchedUrl_IsServedFromStaticRoot_OrAnswered404()
        {
            Assert.Equal("<h1>MesKeeper</h1>", _station.Get("/"));
            Assert.Equal("static text", _station.Get("/docs/a.txt"));
            foreach (var path in new[] { "/docs/missing.txt", "/mes/nosuchfunction", "/api/mutex" })
            {
                var error = Assert.Throws<WebException>(() => _station.Get(path));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
            }
        }

        [Fact]
        public async Task WebSocket_PushesLogLines_ToConnectedClient()
        {
            using (var client = new ClientWebSocket())
            {
                await client.ConnectAsync(new Uri($"ws://127.0.0.1:{_station.SocketPort}/"), CancellationToken.None);
                _station.Get("/mes/info");

                var buffer = new byte[65536];
                using (var timeout = new CancellationTokenSource(15000))
                while (true)
                {
                    var receive = await client.ReceiveAsync(new ArraySegment<byte>(buffer), timeout.Token);
                    var message = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, receive.Count));
                    Assert.Equal("serverlog", (string)message["event"]);
                    if ((string)message["data"]["sender"] == "MesController" && ((string)message["data"]["content"]).Contains("/mes/info")) return;
                }
            }
        }
    }
}
