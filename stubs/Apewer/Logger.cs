// Stand-in for Apewer's Logger, written from the callers in Application.GradingModule, Cores, Application and MesKeeper: log lines go to the
// console, to daily files under <app>/logs when UseFile is on, and to the action hooks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Apewer.Models;

namespace Apewer.Models
{

    /// <summary>One log line.</summary>
    public class LogItem
    {
        public DateTime Clock { get; set; }
        public string Sender { get; set; }
        public string Content { get; set; }

        public override string ToString() => Clock.Lucid() + " " + (Sender == null ? Content : Sender + " | " + Content);
    }

}

namespace Apewer
{

    public class Logger
    {

        private static readonly Logger _default = new Logger();
        private readonly List<Action<LogItem>> _actions = new List<Action<LogItem>>();
        private readonly object _locker = new object();
        private string _purged;

        public static Logger Default { get => _default; }

        /// <summary>Writes the lines to daily files in the log folder.</summary>
        public bool UseFile { get; set; }

        /// <summary>Days of log files kept; older files are deleted. 0 keeps all.</summary>
        public int FileReserved { get; set; }

        /// <summary>The folder of the log files.</summary>
        public string Directory { get; set; } = StorageUtility.CombinePath(RuntimeUtility.ApplicationPath, "logs");

        public void UseAction(Action<LogItem> action)
        {
            if (action == null) return;
            lock (_locker) _actions.Add(action);
        }

        /// <summary>Writes a line of the default logger; the parts are joined with " | ", the first part naming the sender.</summary>
        public static void Write(params object[] content) => _default.Log(content);

        public void Text(string text) => Log(new object[] { text });

        private void Log(object[] content)
        {
            var item = new LogItem { Clock = DateTime.Now };
            if (content != null && content.Length > 1)
            {
                item.Sender = Part(content[0]);
                var parts = new string[content.Length - 1];
                for (var i = 1; i < content.Length; i++) parts[i - 1] = Part(content[i]);
                item.Content = string.Join(" | ", parts);
            }
            else item.Content = content == null || content.Length < 1 ? "" : Part(content[0]);

            var line = item.ToString();
            Action<LogItem>[] actions;
            lock (_locker)
            {
                Console.WriteLine(line);
                if (UseFile) Append(item, line);
                actions = _actions.ToArray();
            }
            foreach (var action in actions)
            {
                try { action(item); }
                catch (Exception ex) { Console.WriteLine("Logger | " + ex.GetType().Name + " | " + ex.Message); }
            }
        }

        private static string Part(object value)
        {
            if (value == null) return "";
            if (value is Type type) return type.FullName;
            if (value is Exception ex) return ex.GetType().Name + " | " + ex.Message;
            return value.ToString();
        }

        private void Append(LogItem item, string line)
        {
            try
            {
                var day = item.Clock.ToString("yyyy-MM-dd");
                System.IO.Directory.CreateDirectory(Directory);
                File.AppendAllText(Path.Combine(Directory, day + ".log"), line + Environment.NewLine, Encoding.UTF8);
                if (_purged != day && FileReserved > 0)
                {
                    _purged = day;
                    foreach (var file in System.IO.Directory.GetFiles(Directory, "*.log"))
                    {
                        if (File.GetLastWriteTime(file) < item.Clock.Date.AddDays(-FileReserved)) File.Delete(file);
                    }
                }
            }
            catch (Exception ex) { Console.WriteLine("Logger | " + ex.GetType().Name + " | " + ex.Message); }
        }

    }

}
