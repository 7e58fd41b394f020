/*
 * Starts the app as a single instance, in a tray icon when the session is interactive and as a
 * service otherwise, then runs the shared startup in Run. Run applies a --port argument and
 * refuses to start if the web port is taken. It then logs PLC socket traffic, starts the loopback
 * web API and the WebSocket service, and launches the scheduled jobs. The static helpers send
 * actions and tips to the tray, and StringLocker serializes work per name.
 */
using Apewer;
using Apewer.Models;
using Apewer.Web;
using Apewer.WinForm;

using MesKeeper.Eap.Messages;
using MesKeeper.Eap.Sorting;

using PlcComm;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

using MenuItem = Apewer.WinForm.MenuItem;
using Process = System.Diagnostics.Process;

namespace MesKeeper
{
	class Program
	{

		static int ProcessId = Process.GetCurrentProcess().Id;

		static Tray Tray { get; set; }
		public static bool InService { get; private set; }

		/// <summary>
		/// 在托盘窗口上同步执行。
		/// </summary>
		public static void Invoke(Action action)
		{
			// Tray is set only inside the tray callback, so before that, and in service mode, this
			// and the other tray helpers do nothing.
			if (action == null) return;
			Tray?.SyncInvoke(action);
		}

		/// <summary>
		/// 在托盘窗口上异步执行。当前线程不会等待调用完成。
		/// </summary>
		public static void BeginInvoke(Action action)
		{
			if (action == null) return;
			Tray?.FormBeginInvoke(action);
		}

		public static void Restart()
		{
			Tray?.Exit(Application.Restart);
		}

		public static void Exit()
		{
			Tray?.Exit();
		}

		public static void ShowTip(string text, string title = null)
		{
			// Tip failures are swallowed so notification errors never reach callers.
			try { Tray?.ShowTip(text, title, ToolTipIcon.None); }
			catch { }
		}

		private static MenuItem[] Menu()
		{
			var menus = new List<MenuItem>();

			// 分档设置的菜单按钮。
			var configSort = ConfigFile.Load();
			// With PositionCount 3, the menu gets the header, three items that write positions 1
			// to 3 (each carrying its number as data), a null entry, then restart and exit.
			if (configSort != null && configSort.PositionCount > 0)
			{
				menus.Add(new MenuItem("分档档位"));
				for (int i = 1; i <= configSort.PositionCount; i++)
				{
					menus.Add(new MenuItem($"写入 {i} 档", m => { Command.WritePosition((int)m.Data); }, i));
				}

				menus.Add(null);
			}

			menus.Add(new[]
			{
				new MenuItem("重新启动", m => { Restart(); }),
				new MenuItem("退出", m => { Exit(); })
			});
			return menus.ToArray();
		}

		[STAThread]
		static void Main(string[] args)
		{

			// Every log item is also published as a serverlog event message.
			void logging(LogItem item) { new EventMessage<string, LogItem>("serverlog", item); }

			// 初始化全局日志对象。
			Logger.Default.UseFile();
			Logger.Default.UseAction(logging);
			WindowsUtility.CatchException(ex => { Logger.Write("Program", "GlobalCatch", ex.GetType().Name, ex.Message); });

			// 检查实例唯一性（互斥）。
			var previous = WindowsUtility.PreviousProcess();
			if (previous.NotEmpty())
			{
				// Calls the running instance's /api/mutex endpoint, waiting up to 30000 ms, before
				// this process returns.
				NetworkUtility.HttpGet($"http://127.0.0.1:{Config.WebPort}/api/mutex", 30000);
				Logger.Write("Program", $"Mutex", $"已存在同名进程，当前进程【PID = {Process.GetCurrentProcess().Id}】即将退出。");
				return;
			}

			// 是否运行在用户交互模式。
			var interactive = Environment.UserInteractive;

			if (interactive)
			{

				var menu = Menu();
				Tray.Run(tray =>
				{

					Tray = tray;
					tray.SetIcon(Tray.GetExeIcon());
					tray.SetTitle(Config.AppTitle);
					tray.SetMenu(menu);

					RuntimeUtility.InBackground(() => { WindowsUtility.SetRun("MesKeeper", RuntimeUtility.ExecutablePath); });

					Logger.Write("已在托盘启动。", $"PID = {ProcessId}");
					Run(args);

				});

			}
			else
			{

				// The second callback runs when the service stops and halts the scheduled jobs
				// through CronAttribute.Break.
				Tray.Service(() =>
				{
					InService = true;
					Logger.Write("已作为服务启动。", $"PID = {ProcessId}");
					Run(args);
				}, () => { CronAttribute.Break(5000); });

			}

		}

		private static void Run(string[] args)
		{

			var processId = Process.GetCurrentProcess().Id;
			var version = Assembly.GetEntryAssembly().GetName().Version.ToString();
			Logger.Write("Main", "进程已启动。", $"PID = {processId}", "Ver = " + version);

			// 解析启动参数。
			if (args.NotEmpty())
			{
				var length = args.Length;
				for (int i = 0; i < length; i++)
				{
					var arg = args[i].Lower();
					if (arg.IsEmpty()) continue;
					if (arg.StartsWith("--port="))
					{
						// Arguments are lowercased first, so "--PORT=8080" sets WebPort to 8080;
						// 65535 is accepted here, unlike in the Config.json check.
						var port = arg.Substring(7).Int32();
						if (port > 0 && port < 65536) Config.WebPort = port;
					}
				}
			}
			Logger.Write("Main", $"已经选择端口 {Config.WebPort}。", $"PID = {processId}", "Ver = " + version);

			// 监测端口是否被占用。
			if (NetworkUtility.ActiveTcpPorts().Contains(Config.WebPort))
			{
				Logger.Write("Main", $"端口 {Config.WebPort} 已被使用，无法启动 Web 服务，当前进程即将退出。", $"PID = {processId}", "Ver = " + version);
				return;
			}

			// 监听 Socket RX TX 并输出到日志。
			PlcComm.Config.OnSocketSent = (remote, data) => Logger.Write("PlcComm", "Socket TX", BytesUtility.ToX2(data, " ", true));
			PlcComm.Config.OnSocketReceived = (port, remote, data) => Logger.Write("PlcComm", "Socket RX", BytesUtility.ToX2(data, " ", true));

			// 启动 Web 服务。
			ApiProgram.Options.SetDefault<DefaultController>();
			ApiProgram.Options.AllowFavIcon = true;
			ApiProgram.Options.WithAccessControl = true;
			ApiProgram.Options.WithClock = true;
			ApiProgram.Options.WithDuration = true;
			ApiProgram.Options.WithException = true;
			ApiProgram.Options.DefaultRenderer = ApiUtility.SetCamelJsonToResponseData;
			// Binds to the loopback address only, so the API can be reached from this machine
			// alone.
			ApiProgram.Mini(new IPEndPoint(IPAddress.Loopback, Config.WebPort));

			// 启动 WebSocket 服务。
			WebSocket.Run();

			RuntimeUtility.InBackground(() => { CronAttribute.Start(); });

		}

	}

	/// <summary>
	/// Gives each name, compared case-insensitively, its own lock object, so callers using the same
	/// name run one at a time while different names run in parallel.
	/// </summary>
	public static class StringLocker
	{

		private static Dictionary<string, Locker> dict = new Dictionary<string, Locker>();

		private class Locker
		{
			internal object locker = new object();
		}

		private static string Key(string s)
		{
			return s.Lower();
		}
		/// <summary>
		/// After Clear, the next call for a name creates a new lock object.
		/// </summary>
		public static void Clear()
		{
			lock (dict) dict.Clear();
		}

		public static void InLock(string s, Action action)
		{
			if (action == null) return;
			InLock(s, () => { action.Invoke(); return (object)null; });
		}

		public static T InLock<T>(string s, Func<T> func)
		{

			if (func == null) return default;
			var key = Key(s);

			// 锁定全局名称列表。获取准备使用的锁。

			Locker locker;
			// The dictionary lock covers only lookup and creation; func runs under the per-name
			// lock, so it never blocks other names.
			lock (dict)
			{
				if (!dict.TryGetValue(key, out locker))
				{
					locker = new Locker();
					dict.Add(key, locker);
				}
			}

			// 锁定具体的锁定对象。
			lock (locker.locker) return func.Invoke();

		}

	}

}
