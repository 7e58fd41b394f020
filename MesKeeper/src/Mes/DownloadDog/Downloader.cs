/*
 * Downloads queued items with a fixed pool of background worker threads that poll one shared queue
 * under a single lock. Each worker resolves the item's path inside DirPath when that is set,
 * downloads into a temporary file, copies it to the target only when the whole response has been
 * read, and reports a Result through the Progress callback. _remains counts items pushed but not
 * yet finished. Break clears the queue and makes every worker leave its loop; the workers exit and
 * are not restarted.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Apewer;

namespace MesKeeper.Mes.DownloadDog
{
    internal class Downloader
    {
        private object _locker = new object();

        private Queue<Item> _queue = new Queue<Item>();

        private Thread[] _threads;

        /// <summary>
        /// 0 keeps running, 1 stops workers between items, 2 also aborts a download in progress
        /// between reads.
        /// </summary>
        private int _break = 0;

        /// <summary>
        /// Raised by Push and lowered once for each item a worker takes, on every outcome,
        /// including path errors.
        /// </summary>
        private int _remains;

        public string DirPath { get; set; }

        /// <summary>
        /// 获取剩余待下载数量。
        /// </summary>
        public int Remains
        {
            get { lock (_locker) { return _remains; } }
        }

        public Action<Result> Progress { get; set; }

        public Downloader(int threads = 4)
        {
            // The worker count is clamped to 1 through 4096; the threads start at once and idle
            // until items arrive.
            if (threads < 1) threads = 1;
            if (threads > 4096) threads = 4096;
            _threads = new Thread[threads];
            for (int i = 0; i < threads; i += 1)
            {
                var thread = new Thread(new ThreadStart(Listen));
                thread.IsBackground = true;
                thread.Start();
                _threads[i] = thread;
            }
        }

        public void Push(Item item)
        {
            if (item == null) return;
            // Enqueue and count happen under the same lock, so Remains never reads lower than the
            // number of items still queued.
            lock (_locker)
            {
                _queue.Enqueue(item);
                AddRemains(1);
            }
        }

        public void Push(string url, string path, bool replace = true)
        {
            if (url.IsEmpty()) return;
            if (path.IsEmpty()) return;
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

        private void Listen()
        {
            while (true)
            {
                // Checked before each dequeue; an idle worker sleeps 200 ms between polls.
                if (_break > 0) break;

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

                var path = item.Path;
                if (path.IsEmpty())
                {
                    var result = new Result();
                    result.Item = item;
                    result.Success = false;
                    result.Message = "下载项中没有指定文件路径。";
                    AddRemains(-1);
                    // Once Break is set, results are still counted off but no longer reported.
                    if (_break != 0) continue;
                    try { if (Progress != null) Progress(result); }
                    catch { }
                    continue;
                }

                if (DirPath.NotEmpty())
                {
                    // Path.Combine returns the item path itself when that is rooted, and ..
                    // segments can climb out, so the resolved full path is checked against the
                    // folder.
                    path = System.IO.Path.Combine(DirPath, path);
                    if (!IsInside(DirPath, path))
                    {
                        var result = new Result();
                        result.Item = item;
                        result.Success = false;
                        result.Message = "下载项的文件路径不在下载文件夹内。";
                        AddRemains(-1);
                        Logger.Write("Downloader", "Error", result.Message, item.Url, item.Path);
                        if (_break != 0) continue;
                        try { if (Progress != null) Progress(result); }
                        catch { }
                        continue;
                    }
                }

                Exception ex = null;
                try
                {
                    // Download returns at once, writing nothing, when the target exists and
                    // Replace is false; that still counts as a success.
                    Download(item.Url, path, item.Replace);
                    AddRemains(-1);
                }
                catch (Exception e)
                {
                    // The count drops whether the download succeeds or throws, so Busy clears even
                    // after failures.
                    AddRemains(-1);
                    ex = e;
                }

                if (ex == null)
                {
                    Logger.Write("Downloader", "OK", item.Url, item.Path);
                    var result = new Result();
                    result.Item = item;
                    result.Success = true;
                    result.LocalPath = path;
                    if (_break != 0) continue;
                    try { if (Progress != null) Progress(result); }
                    catch { }
                    continue;
                }
                else
                {
                    var message = ex.Message();
                    Logger.Write("Downloader", "Error", message, item.Url, item.Path);
                    var result = new Result();
                    result.Item = item;
                    result.Success = false;
                    result.Message = message;
                    result.LocalPath = path;
                    if (_break == 0) try { if (Progress != null) Progress(result); }
                        catch { }
                }
            }
        }

        private void Download(string url, string path, bool replace)
        {
            // 如果文件存在，且不打算替换它，
            // 则直接返回。
            if (File.Exists(path) && !replace) return;

            // 确保目录存在，
            // 所在的位置是一个文件时要删除它。
            var dir = Directory.GetParent(path).FullName;
            if (!Directory.Exists(dir))
            {
                if (File.Exists(dir)) File.Delete(dir);
                Directory.CreateDirectory(dir);
            }

            // 打开文件流。
            // The download goes to a temporary file, deleted on close; the target is written only
            // after the whole response is read, so a failed or broken download leaves it as it was.
            using (var fs = new FileStream(
                path + ".tmp",
                FileMode.Create,
                FileAccess.ReadWrite,
                FileShare.None, 4096, FileOptions.DeleteOnClose))
            {

                // 创建请求。
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Method = "GET";
                request.AllowAutoRedirect = true;
                // The 10000 ms Timeout applies to getting the response; reads from the stream fall
                // under ReadWriteTimeout, which is left at its default.
                request.Timeout = 10000;

                // 开始请求。
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var stream = response.GetResponseStream())
                {
                    long done = 0;
                    // Data is copied at most 1024 bytes per read; a read of 0 bytes marks the end
                    // of the response.
                    byte[] buffer = new byte[1024];
                    while (true)
                    {
                        // A forced break is checked around each blocking read, and the target
                        // is left as it was.
                        if (_break == 2) return;
                        var count = stream.Read(buffer, 0, 1024);
                        if (_break == 2) return;
                        if (count < 1) break;
                        fs.Write(buffer, 0, count);
                        done += count;
                    }
                }
                // The temporary stream is rewound so the copy starts at its first byte;
                // FileMode.Create truncates any existing target first.
                fs.Position = 0;
                using (var target = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None)) fs.CopyTo(target);
            }
        }

        private void AddRemains(int value)
        {
            lock (_locker) { _remains += value; }
        }

        /// <summary>
        /// A trailing separator is added so a sibling such as C:\Down2 does not pass as inside
        /// C:\Down; the comparison ignores case, and any path error counts as outside.
        /// </summary>
        private static bool IsInside(string dirPath, string path)
        {
            try
            {
                var root = System.IO.Path.GetFullPath(dirPath);
                var separator = System.IO.Path.DirectorySeparatorChar.ToString();
                if (!root.EndsWith(separator)) root += separator;
                var full = System.IO.Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
