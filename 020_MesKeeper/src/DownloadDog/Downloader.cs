using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Threading;
using Apewer;

namespace MesKeeper.DownloadDog
{
    class Downloader
    {
        public Logger Logger { get; set; }

        public string DirPath { get; set; }

        private object _locker = new object();

        private Thread[] _threads;

        private Queue<Item> _queue = new Queue<Item>();

        private int _break;

        private int _remains; // 未完成的下载数量。

        public int Remains
        {
            get
            {
                lock (_locker) { return _remains; }
            }
        }

        public Action<Result> Progress { get; set; }

        public Downloader(int threads = 4)
        {
            if (threads < 1) { threads = 1; }
            if (threads > 4096) { threads = 4096; }
            _threads = new Thread[threads];
            for (int i = 0; i < threads; i++)
            {
                var thread = new Thread(Listen);
                thread.IsBackground = true;
                thread.Start();
                _threads[i] = thread;
            }
        }

        public void Push(Item item)
        {
            if (item == null)
            {
                return;
            }

            lock (_locker)
            {
                _queue.Enqueue(item);
                AddRemains(1);
            }
        }

        public void Push(string url, string path, bool replace = true)
        {
            if (url.IsEmpty()) { return; }
            if (path.IsEmpty()) { return; }
            var item = new Item();
            item.Url = url;
            item.Path = path;
            item.Replace = replace;
            Push(item);
        }

        public void Break(bool force = false)
        {
            lock (_locker)
            {
                _queue.Clear();
                _break = force ? 2 : 1;
            }
        }

        void Listen()
        {
            while (true)
            {
                if (_break > 0)
                {
                    break;
                }

                Item item = null;
                lock (_locker)
                {
                    if (_queue.Count > 0)
                    {
                        item = _queue.Dequeue();
                    }
                }

                if (item == null)
                {
                    Thread.Sleep(200);
                    continue;
                }

                var outputPath = item.Path;
                if (outputPath.IsEmpty())
                {
                    var result = new Result();
                    result.Item = item;
                    result.Success = false;
                    result.Message = "下载项中没有指定文件路径。";
                    AddRemains(-1);
                    if (_break == 0)
                    {
                        try { Progress?.Invoke(result); } catch { }
                    }
                    continue;
                }

                if (DirPath.NotEmpty())
                {
                    outputPath = Path.Combine(DirPath, outputPath);
                }

                Exception error = null;
                try
                {
                    Download(item.Url, outputPath, item.Replace);
                    AddRemains(-1);
                }
                catch (Exception e)
                {
                    AddRemains(-1);
                    error = e;
                }

                if (error == null)
                {
                    Apewer.Logger.Write("Downloader", "OK", item.Url, item.Path);
                    var result = new Result();
                    result.Item = item;
                    result.Success = true;
                    result.LocalPath = outputPath;
                    if (_break == 0)
                    {
                        try { Progress?.Invoke(result); } catch { }
                    }
                }
                else
                {
                    var message = error.Message;
                    Apewer.Logger.Write("Downloader", "Error", message, item.Url, item.Path);
                    var result = new Result();
                    result.Item = item;
                    result.Success = false;
                    result.Message = message;
                    result.LocalPath = outputPath;
                    if (_break == 0)
                    {
                        try { Progress?.Invoke(result); } catch { }
                    }
                }
            }
        }

        void Download(string url, string path, bool replace)
        {
            if (File.Exists(path))
            {
                if (!replace) { return; }
            }

            var outputDir = Directory.GetParent(path).FullName;
            if (!Directory.Exists(outputDir))
            {
                if (File.Exists(outputDir))
                {
                    File.Delete(outputDir);
                }
                Directory.CreateDirectory(outputDir);
            }

            using (var fileStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.AllowAutoRedirect = true;
                request.Timeout = 10000;

                using (var responseStream = ((HttpWebResponse)request.GetResponse()).GetResponseStream())
                {
                    var byteStart = 0L;
                    var buffer = new byte[1024];
                    while (true)
                    {
                        if (_break == 2) { break; }
                        var count = responseStream.Read(buffer, 0, 1024);
                        if (_break == 2) { break; }
                        if (count < 1) { break; }
                        fileStream.Write(buffer, 0, count);
                        byteStart += count;
                    }
                }
            }
        }

        void AddRemains(int value)
        {
            lock (_locker) { _remains += value; }
        }
    }
}
