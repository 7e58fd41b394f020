// Stand-in for Apewer's utility classes (TextUtility, StorageUtility, RuntimeUtility, BytesUtility,
// WindowsUtility), written from the callers in Cores, Application and MesKeeper.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Apewer
{

    public static class TextUtility
    {

        public static string Merge(params object[] parts) => parts == null ? "" : string.Concat(parts.Select(x => x?.ToString() ?? ""));

        public static string Join(string separator, params object[] parts) => parts == null ? "" : string.Join(separator, parts.Select(x => x?.ToString() ?? ""));

        /// <summary>A random key of 32 lower-case hex characters.</summary>
        public static string Key() => Guid.NewGuid().ToString("n");

        public static byte[] Bytes(string text, Encoding encoding = null) => text == null ? new byte[0] : (encoding ?? Encoding.UTF8).GetBytes(text);

        public static string Text(byte[] bytes, Encoding encoding = null)
        {
            if (bytes == null || bytes.Length < 1) return "";
            var text = (encoding ?? Encoding.UTF8).GetString(bytes);
            return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
        }

        /// <summary>Trims each text and drops the empty ones.</summary>
        public static string[] Trim(IEnumerable<string> texts) => texts == null ? new string[0] : texts.Select(x => x?.Trim()).Where(x => !string.IsNullOrEmpty(x)).ToArray();

        /// <summary>True when the bytes decode as UTF-8 without error.</summary>
        public static bool IsUTF8(byte[] bytes)
        {
            if (bytes == null) return false;
            try { new UTF8Encoding(false, true).GetString(bytes); return true; }
            catch (DecoderFallbackException) { return false; }
        }

    }

    public static class StorageUtility
    {

        public static string CombinePath(params string[] paths) => Path.Combine(paths.Where(x => !string.IsNullOrEmpty(x)).ToArray());

        /// <summary>Reads a file; empty when it is missing or cannot be read. With wait, a file locked by another writer is tried again for up to a second.</summary>
        public static byte[] ReadFile(string path, bool wait = false)
        {
            for (var i = 0; ; i++)
            {
                try { return File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]; }
                catch (IOException) when (wait && i < 10) { Thread.Sleep(100); }
                catch (Exception) { return new byte[0]; }
            }
        }

        /// <summary>Writes a file, creating its folder when missing.</summary>
        public static bool WriteFile(string path, byte[] bytes)
        {
            try
            {
                var directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
                File.WriteAllBytes(path, bytes ?? new byte[0]);
                return true;
            }
            catch { return false; }
        }

        /// <summary>Deletes a file; true when it is gone. The second argument (send to the recycle bin) has no effect here.</summary>
        public static bool DeleteFile(string path, bool recycle = false)
        {
            try { if (File.Exists(path)) File.Delete(path); return true; }
            catch { return false; }
        }

        public static bool AssureDirectory(string path)
        {
            try { Directory.CreateDirectory(path); return true; }
            catch { return false; }
        }

        public static bool FileExists(string path) => !string.IsNullOrEmpty(path) && File.Exists(path);

        public static bool PathExists(string path) => !string.IsNullOrEmpty(path) && (File.Exists(path) || Directory.Exists(path));

        /// <summary>Creates an empty file (and its folder) when missing.</summary>
        public static bool CreateFile(string path)
        {
            if (File.Exists(path)) return true;
            return WriteFile(path, new byte[0]);
        }

    }

    public static class RuntimeUtility
    {

        /// <summary>Path of the program's executable.</summary>
        public static string ExecutablePath
        {
            get
            {
                var entry = Assembly.GetEntryAssembly();
                return entry != null ? entry.Location : Process.GetCurrentProcess().MainModule.FileName;
            }
        }

        /// <summary>The folder the program runs from.</summary>
        public static string ApplicationPath { get => AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'); }

        /// <summary>Runs the action on a background thread and returns at once; an exception is logged.</summary>
        public static void InBackground(Action action, bool tryCatch = true)
        {
            if (action == null) return;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) when (tryCatch) { Logger.Write("RuntimeUtility", "InBackground", ex.GetType().Name, ex.Message); }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public static void Sleep(int milliseconds) => Thread.Sleep(milliseconds > 0 ? milliseconds : 0);

    }

    public static class BytesUtility
    {

        /// <summary>Bytes as two-digit hex, joined with the separator.</summary>
        public static string ToX2(byte[] bytes, string separator = "", bool upper = false)
        {
            if (bytes == null) return "";
            var format = upper ? "X2" : "x2";
            return string.Join(separator ?? "", bytes.Select(x => x.ToString(format)));
        }

        /// <summary>Bytes as lower-case hex.</summary>
        public static string ToHex(byte[] bytes) => ToX2(bytes, "", false);

        /// <summary>Hex text (separators allowed) to bytes; empty when invalid.</summary>
        public static byte[] FromHex(string hex)
        {
            if (hex == null) return new byte[0];
            var digits = new string(hex.Where(Uri.IsHexDigit).ToArray());
            if (digits.Length % 2 != 0) return new byte[0];
            var bytes = new byte[digits.Length / 2];
            for (var i = 0; i < bytes.Length; i++) bytes[i] = Convert.ToByte(digits.Substring(i * 2, 2), 16);
            return bytes;
        }

    }

    public static class WindowsUtility
    {

        /// <summary>Logs unhandled exceptions of the process through the action.</summary>
        public static void CatchException(Action<Exception> action)
        {
            if (action == null) return;
            AppDomain.CurrentDomain.UnhandledException += (s, e) => action(e.ExceptionObject as Exception ?? new Exception(Convert.ToString(e.ExceptionObject)));
#if NETFRAMEWORK
            System.Windows.Forms.Application.SetUnhandledExceptionMode(System.Windows.Forms.UnhandledExceptionMode.CatchException);
            System.Windows.Forms.Application.ThreadException += (s, e) => action(e.Exception);
#endif
        }

        /// <summary>Other running processes of the same program (same process name), excluding this one.</summary>
        public static Process[] PreviousProcess()
        {
            var current = Process.GetCurrentProcess();
            var result = Process.GetProcessesByName(current.ProcessName).Where(x => x.Id != current.Id).ToList();
            // Under Mono another managed program is named after the runtime ("mono"), so it is found by
            // the program file that follows the runtime on its command line.
            if (Type.GetType("Mono.Runtime") != null && Directory.Exists("/proc"))
            {
                var program = Path.GetFileName(RuntimeUtility.ExecutablePath);
                foreach (var folder in Directory.GetDirectories("/proc"))
                {
                    if (!int.TryParse(Path.GetFileName(folder), out var id) || id == current.Id || result.Any(x => x.Id == id)) continue;
                    try
                    {
                        var args = File.ReadAllText(Path.Combine(folder, "cmdline")).Split('\0');
                        if (!Path.GetFileName(args[0]).StartsWith("mono")) continue;
                        var file = args.Skip(1).FirstOrDefault(x => !x.StartsWith("-"));
                        if (file != null && string.Equals(Path.GetFileName(file), program, StringComparison.OrdinalIgnoreCase)) result.Add(Process.GetProcessById(id));
                    }
                    catch (Exception) { }
                }
            }
            return result.ToArray();
        }

#if NETFRAMEWORK
        /// <summary>Starts the command with the user's session (the HKCU Run key).</summary>
        public static void SetRun(string name, string command)
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run"))
            {
                key.SetValue(name, "\"" + command + "\"");
            }
        }
#endif

    }

}
