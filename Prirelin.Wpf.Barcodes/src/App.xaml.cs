/*
 * Prism application that builds the dependency container, blocks a second running instance and
 * logs error text to hourly files. RegisterTypes fills the container with configuration, logging,
 * HTTP, database, socket, license and language services, plus three dialog views. CreateShell then
 * resolves PrismProvider before the main window. HandleException masks certain library names in
 * the message, appends it under a lock to a file in DataLogs, and then shows it to the user.
 */
using Prirelin.Wpf.Barcodes.Assets.Helpers;
using Cores.Languages;
using Cores.Dialogs.Views;
using Cores.Ioc;
using Cores.Https;
using Cores.Liscenses;
using Prirelin.Wpf.Barcodes.Extensions;
using Prirelin.Wpf.Barcodes.Sockets;
using Prirelin.Wpf.Barcodes.ViewModels;
using Prirelin.Wpf.Barcodes.Views;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using NLog.Extensions.Logging;
using Prism.Ioc;
using Prism.Unity;
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;

namespace Prirelin.Wpf.Barcodes
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Read from Config on every access, not cached; it appears in the duplicate-instance
        /// message.
        /// </summary>
        public static string Title => Config.AppTitle;
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // dbconfig (logSavedDays, initTables); registered before the database client, whose factory reads it.
            containerRegistry.RegisterInstance<IConfigurationRoot>(new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory).AddJsonFile("appsettings.json", true).Build());
            // NLog writes where nlog.config says (DataLogs beside the program).
            containerRegistry.RegisterInstance<ILogger>(LoggerFactory.Create(b => b.AddNLog()).CreateLogger("Barcodes"));
            containerRegistry.AddHttpInvoker();
            containerRegistry.AddSqlSugarClient();
            containerRegistry.AddRawTcpSocketService();
            containerRegistry.RegisterSingleton<ILicenseService, LicenseService>();
            containerRegistry.RegisterSingleton<ILanguageManager, LanguageManager>();
            // As a singleton, the instance created in CreateShell is the same one every later
            // resolve receives.
            containerRegistry.RegisterSingleton<PrismProvider, PrismProvider>();
            containerRegistry.RegisterDialog<LangView>();
            containerRegistry.RegisterDialog<InputMessageView>();
            containerRegistry.RegisterDialog<AlarmView>();
        }
        protected override Window CreateShell()
        {
            // The result is discarded; resolving it first means the singleton is constructed
            // before the main window.
            this.Container.Resolve<PrismProvider>();
            return Container.Resolve<MainView>();
        }
        //程序启动方法
        protected override void OnStartup(StartupEventArgs e)
        {
            // MainModule may be null, so the null-conditional is needed; for "App.exe" the name
            // searched is "App".
            string processModule = Process.GetCurrentProcess().MainModule?.ModuleName;
            // The count includes this process, so more than one means another process with the
            // same name is running.
            if (!string.IsNullOrEmpty(processModule) && Process.GetProcessesByName(Path.GetFileNameWithoutExtension(processModule)).Length > 1)
            {
                MessageBox.Show($"{Title}已运行，不需要重复启动！", "启动提示!");
                Current.Shutdown();
                // Returning skips base.OnStartup, so the container and shell are never built.
                return;
            }
            base.OnStartup(e);
        }
        private static object _locker = new object();
        public static void HandleException(string exceptionMsg)
        {
            // Case variants are listed because no IgnoreCase option is used; \b limits matches to
            // whole words, so "HalconDotNet.HOperatorSet" becomes "huli.huli".
            string halconSearchPattern = @"\b(?:halcon|HalconDotNet|HALCON|halcondotnet|HOperatorSet|hOperatorset|halconapi|HalconAPI)\b";
            string replaceString = "huli";
            string errMsg = Regex.Replace(exceptionMsg, halconSearchPattern, replaceString);
            string baseFilePath = Path.Combine(AppContext.BaseDirectory, "DataLogs");
            if (!Directory.Exists(baseFilePath))
            { Directory.CreateDirectory(baseFilePath); }
            // One file per hour: a call at 14:05 writes to the file whose name ends in 14.
            string filePath = Path.Combine(baseFilePath, $"Error_{@DateTime.Now.ToString("yyyyMMddHH")}.log");
            // Serializes the file's creation and appends from concurrent callers within this process.
            lock (_locker)
            {
                if (!File.Exists(filePath))
                {
                    // Dispose closes the handle File.Create returns, so AppendAllText can open the
                    // file.
                    File.Create(filePath).Dispose();
                }
                File.AppendAllText(filePath, $"【{@DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}】{ errMsg }{Environment.NewLine}", Encoding.UTF8);
            }
            // Shown outside the lock, so a waiting modal box does not hold up other writers.
            MessageBox.Show("发生异常，具体查看日志信息:" + errMsg);//提示用户发生异常
        }
    }
}
