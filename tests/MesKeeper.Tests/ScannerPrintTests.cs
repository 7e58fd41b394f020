/*
 * Tests the program's scanner-driven and printing jobs, plus the downloader. ScannerStation starts
 * the program with its own folder, SystemDrive, two fake scanners and a webhook server. It puts a
 * bartend stub on the PATH that records each print to BartendLog. As an xUnit class fixture, one
 * running program serves every test in ScannerPrintTests, so files and call logs build up across
 * tests. Tests therefore filter for their own values. Two tests construct the program's types
 * directly in the test process instead of going through HTTP.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MesKeeper.Mes.DownloadDog;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MesKeeper.Tests
{
    /// <summary>A TCP barcode scanner on 127.0.0.1 (ephemeral port): sends each barcode to its connected clients.</summary>
    sealed class ScannerPeer : IDisposable
    {
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        readonly List<Socket> _clients = new List<Socket>();

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        public int Clients { get { lock (_clients) return _clients.Count; } }

        public ScannerPeer()
        {
            _listener.Start();
            new Thread(() =>
            {
                // Accepted sockets are kept under the lock, because Send, Clients and Dispose walk
                // the same list from other threads.
                try { while (true) { var socket = _listener.AcceptSocket(); lock (_clients) _clients.Add(socket); } }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Send(string barcode)
        {
            // Each barcode is sent as one line ending in CRLF, to every connected client.
            lock (_clients) foreach (var client in _clients) client.Send(Encoding.UTF8.GetBytes(barcode + "\r\n"));
        }

        public void Dispose()
        {
            _listener.Stop();
            lock (_clients) foreach (var client in _clients) client.Close();
        }
    }

    /// <summary>
    /// The program in a folder of its own, started as the README starts it (MONO_IOMAP=all, stubs/bartend on the PATH),
    /// with AutoVisit.json and ScannerAgent.json on the scanner and webhook peers, and SystemDrive on a folder of the test.
    /// </summary>
    public sealed class ScannerStation : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "meskeeper-jobs-" + Guid.NewGuid().ToString("n"));
        public readonly int Port = Station.FreePort(), AgentPort = Station.FreePort();
        internal readonly ScannerPeer AutoScanner = new ScannerPeer(), AgentScanner = new ScannerPeer();
        internal readonly HttpPeer Webhooks = new HttpPeer();
        public readonly ConcurrentQueue<string> Calls = new ConcurrentQueue<string>();
        public readonly string Drive, BartendLog;
        readonly Process _program;

        public ScannerStation()
        {
            // The path is unescaped before it is logged, so assertions can compare barcodes with
            // spaces or & exactly as scanned.
            Webhooks.Handler = (path, body) => { Calls.Enqueue(Uri.UnescapeDataString(path)); return "{}"; };
            Drive = Path.Combine(Folder, "drive");
            BartendLog = Path.Combine(Folder, "bartend.log");
            // LabelPrint must exist under the program's SystemDrive before any template print, and
            // the tests put templates there.
            Directory.CreateDirectory(Path.Combine(Drive, "LabelPrint"));
            Station.Copy(Folder, Port, Station.FreePort());
            // One scanner with two webhooks, each carrying a {barcode} placeholder, so every
            // forwarded scan gives two calls.
            File.WriteAllText(Path.Combine(Folder, "AutoVisit.json"), $@"{{""Enabled"":true,""Scanners"":[{{""IP"":""127.0.0.1"",""Port"":{AutoScanner.Port},
                ""Webhooks"":[""{Webhooks.Url}hook1?barcode={{barcode}}"",""{Webhooks.Url}hook2?code={{barcode}}""]}}]}}");
            // The agent answers each "READ" on AgentPort, with "EMPTY" when no barcode is waiting.
            File.WriteAllText(Path.Combine(Folder, "ScannerAgent.json"), $@"{{""Agent"":{{""Port"":{AgentPort},""Command"":""READ"",""Empty"":""EMPTY"",""Manual"":0}},
                ""Scanners"":[{{""Enabled"":true,""IP"":""127.0.0.1"",""Port"":{AgentScanner.Port}}}]}}");

            var repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repo, "stubs", "bartend"))) repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            // The stub folder goes first on a colon-separated PATH, so bartend resolves to the
            // stub. BARTEND_LOG tells it where to log.
            _program = Station.Launch(Folder, "--port=" + Port, new StringBuilder(), "SystemDrive=" + Drive, "BARTEND_LOG=" + BartendLog,
                "PATH=" + Path.Combine(repo, "stubs", "bartend") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Station.Wait(() => Station.Answers(Port, "/mes/info"));
            // Scans sent before the program has connected would be lost, so the fixture waits for
            // both scanner connections.
            Station.Wait(() => AutoScanner.Clients > 0 && AgentScanner.Clients > 0);
            // The agent's listener is probed with a plain TCP connect until it accepts.
            Station.Wait(() => { try { new TcpClient("127.0.0.1", AgentPort).Close(); return true; } catch (SocketException) { return false; } });
        }

        public string Get(string path, string json = null) => Station.Get(Port, path, json);

        /// <summary>The error message of the reply; null when the reply is "ok".</summary>
        public string Error(string path, string json = null)
        {
            var reply = JObject.Parse(Get(path, json));
            // The reply's message is returned for any status other than "ok".
            return (string)reply["status"] == "ok" ? null : (string)reply["message"];
        }

        /// <summary>The lines bartend was started for: template, data file, data text.</summary>
        public string[][] Printed()
        {
            // Each log line is tab-separated into template, data file and data text. With no log
            // yet, the result is empty.
            return File.Exists(BartendLog) ? File.ReadAllLines(BartendLog).Select(l => l.Split('\t')).ToArray() : new string[0][];
        }

        public void Dispose()
        {
            Station.Stop(_program, Folder);
            AutoScanner.Dispose();
            AgentScanner.Dispose();
            Webhooks.Dispose();
        }
    }

    public class ScannerPrintTests : IClassFixture<ScannerStation>
    {
        private readonly ScannerStation _station;

        public ScannerPrintTests(ScannerStation station) { _station = station; }

        [Fact]
        public void AutoVisit_SendsEachScannedBarcode_ToEveryWebhook_ButNotNG()
        {
            // NG is expected to be dropped: two forwarded barcodes times two webhooks makes four
            // calls.
            foreach (var barcode in new[] { "A001", "NG", "B 002&x" })
            {
                _station.AutoScanner.Send(barcode);
                Thread.Sleep(300);
            }
            Assert.True(Station.Wait(() => _station.Calls.Count >= 4));
            // The extra pause gives a wrongly forwarded NG call time to arrive, so the exact
            // comparison below would catch it.
            Thread.Sleep(300);
            // The webhook calls can arrive in any order, so they are sorted ordinally before
            // comparing.
            Assert.Equal(new[] { "/hook1?barcode=A001", "/hook1?barcode=B 002&x", "/hook2?code=A001", "/hook2?code=B 002&x" }, _station.Calls.OrderBy(c => c, StringComparer.Ordinal));
        }

        [Fact]
        public void AutoVisit_NotEnabled_ConnectsToNoScanner()
        {
            // Built in this process as the program builds it at start, from AutoVisit.json beside it.
            using (var scanner = new ScannerPeer())
            {
                // The scanner port written into AutoVisit.json points at this test's own peer, and
                // Enabled is false.
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoVisit.json"), $@"{{""Enabled"":false,""Scanners"":[{{""IP"":""127.0.0.1"",""Port"":{scanner.Port},""Webhooks"":[]}}]}}");
                new Mes.AutoVisit.AutoVisitCron();
                Thread.Sleep(1000);
                // A second after construction, no connection has reached the scanner.
                Assert.Equal(0, scanner.Clients);
            }
        }

        [Fact]
        public void ScannerAgent_AnswersPollWithLatestBarcode_ElseTheEmptyAnswer()
        {
            using (var client = new TcpClient("127.0.0.1", _station.AgentPort))
            {
                var stream = client.GetStream();
                stream.ReadTimeout = 5000;
                // Each poll sends the configured command "READ" and returns whatever one read of
                // the stream yields. ReadTimeout turns a missing answer into a failure rather than
                // a hang.
                Func<string> poll = () =>
                {
                    stream.Write(Encoding.ASCII.GetBytes("READ"), 0, 4);
                    var buffer = new byte[1024];
                    return Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                };
                // The scan comes first, then the polls: the first answers it and clears it.
                _station.AgentScanner.Send("AGENT-7");
                // The log line shows the agent has taken the scan before the first poll is sent.
                Assert.True(Station.Wait(() => Directory.GetFiles(Path.Combine(_station.Folder, "logs")).Any(f => File.ReadAllText(f).Contains("Barcode = AGENT-7"))));
                Thread.Sleep(200);
                Assert.Equal("AGENT-7", poll());
                // The first poll consumed the barcode, so the second gets the configured empty
                // answer.
                Assert.Equal("EMPTY", poll());
            }
        }

        [Fact]
        public void PrintByTemplate_WritesCodeFile_StartsBartend_RefusesMissingOrOutsideTemplate()
        {
            var folder = Path.Combine(_station.Drive, "LabelPrint");
            File.WriteAllText(Path.Combine(folder, "T1.BTW"), "template");
            File.WriteAllText(Path.Combine(_station.Drive, "Outside.BTW"), "template");

            Assert.Null(_station.Error("/mes/print?templateName=T1&code=C123"));
            Assert.Equal("C123", File.ReadAllText(Path.Combine(folder, "CellNumber.txt")));
            // Bartend gets Windows-style paths under SystemDrive. The template appears without its
            // .BTW extension, with the code file CellNumber.txt beside it.
            var expected = new[] { _station.Drive + "\\LabelPrint\\T1", _station.Drive + "\\LabelPrint\\CellNumber.txt", "C123" };
            Assert.True(Station.Wait(() => _station.Printed().Any(p => p.SequenceEqual(expected))));

            // Two prints at once: each is printed with its own code.
            var prints = new[] { "C7", "C8" }.Select(c => System.Threading.Tasks.Task.Run(() => _station.Error("/mes/print?templateName=T1&code=" + c))).ToArray();
            Assert.Equal(new string[] { null, null }, prints.Select(t => t.Result));
            foreach (var c in new[] { "C7", "C8" })
                Assert.True(Station.Wait(() => _station.Printed().Any(p => p.SequenceEqual(new[] { expected[0], expected[1], c }))), c);

            // "../Outside" names a real file that lies outside LabelPrint. It is refused with the
            // same message as a template that does not exist.
            foreach (var name in new[] { "NOPE", "../Outside" })
                Assert.Equal($"未找到模版 [ {name} ]，请配置本地模板", _station.Error("/mes/print?templateName=" + Uri.EscapeDataString(name) + "&code=C1"));
        }

        [Fact]
        public void PrintByBtwPath_QueuesBartendWithContent_RefusesMissingFileOrParameters()
        {
            var btw = Path.Combine(_station.Folder, "label.btw");
            File.WriteAllText(btw, "template");

            Assert.Null(_station.Error("/mes/print?btw=" + Uri.EscapeDataString(btw) + "&content=hello%20world"));
            string[] printed = null;
            Assert.True(Station.Wait(() => (printed = _station.Printed().FirstOrDefault(p => p[0] == btw)) != null));
            Assert.Equal("hello world", printed[2]);
            // The wait passes only once the data file bartend was given has been removed.
            Assert.True(Station.Wait(() => !File.Exists(printed[1])), "the data file stays");

            var missing = Path.Combine(_station.Folder, "none.btw");
            Assert.Equal($"Bartend 模板文件 {missing} 不存在。", _station.Error("/mes/print?btwpath=" + Uri.EscapeDataString(missing) + "&text=x"));
            // A request with no parameters, templateName without code, or btw without content is
            // each refused as missing parameters.
            foreach (var query in new[] { "", "templateName=T1", "btw=" + Uri.EscapeDataString(btw) })
                Assert.Equal("缺少参数。", _station.Error("/mes/print?" + query));
        }

        [Fact]
        public void DownEL_AsService_RefusesToOpenTheWindow()
        {
            // The body carries a download list. The program refuses it because it is running as a
            // service, without opening a window.
            Assert.Equal("当前进程正在以服务运行，不支持弹出界面。", _station.Error("/mes/downel", $"{{\"items\":[{{\"url\":\"{_station.Webhooks.Url}a\",\"path\":\"a.txt\"}}]}}"));
        }

        [Fact]
        public void Downloader_FetchesItemsIntoTheFolder_KeepsWhatItMustNotReplace_RefusesPathsOutside()
        {
            var root = Path.Combine(Path.GetTempPath(), "meskeeper-down-" + Guid.NewGuid().ToString("n"));
            var folder = Path.Combine(root, "files");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "keep.txt"), "old");
            File.WriteAllText(Path.Combine(folder, "failed.txt"), "old");
            var results = new ConcurrentQueue<Result>();
            var downloader = new Downloader { DirPath = folder, Progress = r => results.Enqueue(r) };
            // The values 0 to 999 each followed by a comma make 3890 characters, a body larger
            // than the short "alpha" reply.
            var big = string.Concat(Enumerable.Range(0, 1000).Select(i => i + ","));
            using (var files = new HttpPeer { Handler = (path, body) => path == "/a.txt" ? "alpha" : big })
            {
                downloader.Push(files.Url + "a.txt", "a.txt");
                downloader.Push(files.Url + "b.txt", "deep/b.txt");
                // The third argument false keeps the existing keep.txt, so it still reads "old".
                downloader.Push(files.Url + "a.txt", "keep.txt", false);
                // This target resolves to root, outside the download folder, and is refused
                // without being written.
                downloader.Push(files.Url + "a.txt", "../escape.txt");
                // Nothing answers on this port: the request fails.
                downloader.Push("http://127.0.0.1:" + Station.FreePort() + "/a.txt", "failed.txt");
                // One Result is expected per pushed item, five in all, before Break stops the
                // downloader.
                Assert.True(Station.Wait(() => results.Count == 5));
                downloader.Break(true);
            }
            try
            {
                Assert.Equal("alpha", File.ReadAllText(Path.Combine(folder, "a.txt")));
                Assert.Equal(big, File.ReadAllText(Path.Combine(folder, "deep", "b.txt")));
                Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "keep.txt")));
                Assert.False(File.Exists(Path.Combine(root, "escape.txt")));
                Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "failed.txt")));
                // Only top-level files are listed: "deep" is a folder, and nothing was created for
                // the refused path.
                Assert.Equal(new[] { "a.txt", "failed.txt", "keep.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
                // Only the refused path and the unreachable URL fail. The kept keep.txt still
                // counts as a success.
                Assert.Equal(new[] { "../escape.txt", "failed.txt" }, results.Where(r => !r.Success).Select(r => r.Item.Path).OrderBy(p => p, StringComparer.Ordinal));
                var refused = results.Single(r => r.Item.Path == "../escape.txt");
                Assert.Equal("下载项的文件路径不在下载文件夹内。", refused.Message);
                // No items are left queued after all five results.
                Assert.Equal(0, downloader.Remains);
            }
            finally { Directory.Delete(root, true); }
        }
    }
}
