/*
 * Queues print jobs for BarTender and runs them one at a time on a single background thread,
 * started by the first accepted job. Print checks the template file and the content, enqueues the
 * job under the lock and returns null, or returns an error text without queueing. The worker
 * writes the content to a text file named by TextUtility.Key in the temp folder, runs bartend.exe
 * with the template and that file, waits for it to exit and then deletes the file.
 */
using System;
using System.Diagnostics;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Apewer;
using Apewer.Web;

namespace MesKeeper.Mes.PrintDog
{
    /// <summary>
    /// 打印机管理器。
    /// </summary>
    public static class BarTender
    {
        private static object _locker = new object();

        private static Queue<Item> _queue = new Queue<Item>();

        private static Thread _thread = null;

        private class Item
        {
            public string BtwPath { get; set; }
            public string Content { get; set; }
        }

        public static string Print(string btwPath, string content)
        {
            if (!System.IO.File.Exists(btwPath))
            {
                var str = TextUtility.Merge("Bartend 模板文件 ", btwPath, " 不存在。");
                Logger.Write(typeof(BarTender), str);
                return str;
            }

            if (content.IsEmpty())
            {
                var str = TextUtility.Merge("没有指定打印的内容。");
                Logger.Write(typeof(BarTender), str);
                return str;
            }

            lock (_locker)
            {
                // 取出请求并加入队列。
                _queue.Enqueue(new Item { BtwPath = btwPath, Content = content });

                // 告诉执行队列的线程方法开始执行。
                if (_thread == null)
                {
                    _thread = new Thread(new ThreadStart(Listen));
                    _thread.IsBackground = true;
                    _thread.Start();
                }
            }

            // null means the job was queued, not that it printed; later printing failures are only
            // logged.
            return null;
        }


        // 执行队列的线程方法。
        private static void Listen()
        {
            while (true)
            {
                // 取出一条请求。
                Item item = null;
                lock (_locker)
                {
                    if (_queue.Count > 0)
                    {
                        item = _queue.Dequeue();
                    }
                }

                // 如果没有请求，则每次等待 100 毫秒。
                if (item == null)
                {
                    Thread.Sleep(100);
                    continue;
                }

                // 如果取到请求，则打印。

                // 临时文件名。
                var txt = System.IO.Path.Combine(
                    System.IO.Path.GetTempPath(),
                    TextUtility.Key() + ".txt");

                // 保存文本文件。
                var bytes = TextUtility.Bytes(item.Content, Encoding.Default);
                var writed = StorageUtility.WriteFile(txt, bytes);
                if (!writed)
                {
                    Logger.Write(typeof(BarTender), "无法写入文本文件。", txt, item.Content);
                    // If the text file cannot be written, the job is dropped after logging.
                    continue;
                }

                // 目录。
                var btw = item.BtwPath;

                // 启动 Bartend。
                var args = "/F=\"" + btw + "\" /D=\"" + txt + "\" /P /x";
                var exepath = "bartend.exe";
                try
                {
                    // The worker polls every 200 ms until bartend exits, so jobs never overlap.
                    var process = Process.Start(exepath, args);

                    while (!process.HasExited) Thread.Sleep(200);
                }
                catch (Exception ex)
                {
                    Logger.Write(typeof(BarTender), "调用 Bartend 失败。", ex.Message());
                }

                // The data file is deleted whether or not bartend started.
                StorageUtility.DeleteFile(txt, false);
            }
        }

    }
}
