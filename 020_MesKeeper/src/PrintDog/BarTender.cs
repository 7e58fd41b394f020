using Apewer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace MesKeeper.PrintDog
{
    public static class BarTender
    {
        class Item
        {
            public string BtwPath { get; set; }

            public string Content { get; set; }
        }

        static object _locker = new object();

        static Queue<Item> _queue = new Queue<Item>();

        static Thread _thread = null;

        public static string Print(string btwPath, string content)
        {
            if (!File.Exists(btwPath))
            {
                var error = "Bartend 模板文件 " + btwPath + " 不存在。";
                Logger.Write(typeof(BarTender), error);
                return error;
            }

            if (content.IsEmpty())
            {
                var error = "没有指定打印的内容。";
                Logger.Write(typeof(BarTender), error);
                return error;
            }

            lock (_locker)
            {
                var item = new Item();
                item.BtwPath = btwPath;
                item.Content = content;
                _queue.Enqueue(item);
                if (_thread == null)
                {
                    _thread = new Thread(Listen);
                    _thread.IsBackground = true;
                    _thread.Start();
                }
            }

            return null;
        }

        static void Listen()
        {
            while (true)
            {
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
                    Thread.Sleep(100);
                    continue;
                }

                var txtName = Apewer.TextUtility.Key() + ".txt";
                var txtPath = Path.Combine(Path.GetTempPath(), txtName);

                var txtBytes = item.Content.Bytes(Encoding.Default);
                if (!Apewer.StorageUtility.WriteFile(txtPath, txtBytes))
                {
                    Logger.Write(typeof(BarTender), "无法写入文本文件。", txtPath, item.Content);
                    continue;
                }

                var btwPath = item.BtwPath;
                var arguments = @"/F=""" + btwPath + @""" /D=""" + txtPath + @""" /P /x";
                var command = "bartend.exe";
                try
                {
                    var process = Process.Start(command, arguments);
                    while (!process.HasExited)
                    {
                        Thread.Sleep(200);
                    }
                }
                catch (Exception e)
                {
                    Logger.Write(typeof(BarTender), "调用 Bartend 失败。", e.Message);
                }
                Apewer.StorageUtility.DeleteFile(txtPath);
            }
        }
    }
}
