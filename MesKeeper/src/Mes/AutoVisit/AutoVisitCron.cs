/*
 * Runs at startup to read AutoVisit.json from the application folder and, when it is enabled,
 * keeps a background TCP client to each configured scanner. Every barcode a scanner sends goes to
 * Scan, which finds the scanner entry by IP and port, trims the text and calls each of its webhook
 * URLs in the background with the barcode in place of {barcode}. The loaded config is held in
 * _config and read again by Scan, so the scanner list in use is the one loaded at startup.
 */
using System;
using System.Windows.Forms;
using Apewer;
using Forms = System.Windows.Forms;
using Mes = MesKeeper.Mes;

namespace MesKeeper.Mes.AutoVisit
{
    [Cron(CronCycle.Startup)]
    public class AutoVisitCron
    {
        private const int Retry = 5000;     // 连接失败重试间隔（毫秒）。


        private ConfigFile _config;
        private Scanner[] _scanners;


        /// <summary>
        /// A missing file, empty config, Enabled false or empty scanner list starts nothing. One
        /// TcpScanner instance is shared by all the client loops, which retry every 5 seconds.
        /// </summary>
        public AutoVisitCron()
        {
            // 载入配置文件。
            _config = Load();
            if (_config == null || !_config.Enabled) return;

            // 检查扫码枪连接。
            _scanners = _config.Scanners;
            if (_scanners.IsEmpty()) return;
            _scanners = _scanners.FindAll(x => x != null);
            if (_scanners.IsEmpty()) return;

            var tcpScanner = new Mes.TcpScanner();
            tcpScanner.Logger = Logger.Default;

            // 对每个扫码枪建立连接。
            foreach (var scanner in _config.Scanners)
            {
                if (scanner == null) continue;
                RuntimeUtility.InBackground(delegate ()
                {
                    // 连接扫码枪服务端。
                    tcpScanner.RunClient(scanner.IP, scanner.Port, Retry, Scan);
                });
            }

        }

        /// <summary>
        /// Returns null when the file is missing, empty, not JSON or fails to deserialize; every
        /// one of these cases except the missing file is logged.
        /// </summary>
        private ConfigFile Load()
        {
            // 配置文件路径。
            var path = StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, "AutoVisit.json");
            if (!StorageUtility.FileExists(path)) return null;

            // 配置文本。
            var text = TextUtility.Text(StorageUtility.ReadFile(path, true));
            if (text.IsEmpty())
            {
                Logger.Write(this, "Load", "配置文件为空。");
                return null;
            }

            // 解析 JSON 格式。
            var json = Json.From(text);
            if (json == null)
            {
                Logger.Write(this, "Load", "配置文件不是 JSON 格式。");
                return null;
            }

            // 尝试反序列化。
            var config = json.Object<ConfigFile>();
            if (config == null)
            {
                Logger.Write(this, "Load", "配置文件无法反序列化。");
            }
            else
            {
                Logger.Write(this, "Load", "OK");
            }
            return config;
        }

        private void Scan(string ip, int port, string barcode)
        {
            // 去掉所有不可见字符。
            barcode = barcode.ToTrim();

            // A configured Port of 0 matches any port from that IP; the first matching entry wins,
            // so later entries that also match are not used for that address.
            var scanner = _config.Scanners.Find(x => x.IP == ip && (x.Port == 0 || x.Port == port));
            if (scanner == null) return;

            if (scanner.Webhooks.IsEmpty()) return;
            if (barcode.IsEmpty()) return;
            Logger.Write(this, "Scan", scanner.IP, barcode);

            // An NG reading is logged but not forwarded to any webhook.
            if (barcode == "NG") return;

            foreach (var webhook in scanner.Webhooks)
            {
                if (webhook.IsEmpty()) continue;
                RuntimeUtility.InBackground(delegate ()
                {
                    // Each webhook is a template: every {barcode} in it is replaced with the
                    // URL-encoded barcode, the GET waits up to 30000 ms, and the response text is
                    // only logged.
                    var url = webhook.Replace("{barcode}", barcode.EncodeUrl());
                    var responseText = TextUtility.Text(NetworkUtility.HttpGet(url, 30000).ResponseData);
                    Logger.Write(this, "Webhook", "URL = " + url, "Response = " + responseText);
                });
            }
        }
    }
}
