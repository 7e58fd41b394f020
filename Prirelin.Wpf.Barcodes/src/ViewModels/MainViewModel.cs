/*
 * Drives the main window: it checks the license, builds the menu tree, opens views as tabs and
 * runs a background loop that purges old records and log files. The constructor validates
 * registration first because InitMenus reads IsRegistered, and an unregistered copy gets only the
 * About page. Menu entries and OpenMenuEvent messages both end in one of two results: a view
 * created by reflection from its TargetView name and added to Pages, or the existing tab with the
 * same header selected. Closing the application publishes CloseAppEvent, cancels the shared token
 * and waits up to five seconds for the cleanup loop before shutdown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Events;
using Application.Share.Events;
using Prism.Services.Dialogs;
using Prism.Commands;
using System.Windows;
using System;
using System.Windows.Input;
using Prirelin.Wpf.Barcodes.Models;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections.ObjectModel;
using prirelin.net.vi.interfaces;
using Microsoft.Extensions.Logging;
using System.Threading;
using System.Threading.Tasks;
using Cores.Liscenses;
using Cores.Ioc;
using Prirelin.Wpf.Barcodes.Interfaces;
using System.IO;
using Prirelin.Wpf.Barcodes.Assets.Consts;
using Prirelin.Wpf.Barcodes.Assets.Helpers;

namespace Prirelin.Wpf.Barcodes.ViewModels
{
    /// <summary>
    /// 主窗体模型
    /// </summary>
    public class MainViewModel : ObservableObject
    {
        /// <summary>
        /// 界面是否初始化完成
        /// </summary>
        private bool _initDone;
        /// <summary>
        /// 软件名称
        /// </summary>
        private string title = $"{App.Title} V2.7.1";
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                // Setters in this class compare with the stored value first and raise
                // PropertyChanged only on a real change. Strings here compare ordinally, so a
                // change in case alone still notifies.
                if (string.Equals(title, value, StringComparison.Ordinal))
                    return;
                title = value;
                this.OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// 打开菜单命令
        /// </summary>
        private ICommand openMenuCommand;
        /// <summary>
        /// 打开菜单命令
        /// </summary>
        public ICommand OpenMenuCommand
        {
            get => openMenuCommand;
            set
            {
                if (Equals(openMenuCommand, value))
                    return;
                openMenuCommand = value;
                this.OnPropertyChanged(nameof(OpenMenuCommand));
            }
        }
        /// <summary>
        /// 最小化 
        /// </summary>
        private ICommand miniMiumCommand;
        public ICommand MiniMiumCommand
        {
            get => miniMiumCommand;
            set
            {
                if (Equals(miniMiumCommand, value))
                    return;
                miniMiumCommand = value;
                this.OnPropertyChanged(nameof(MiniMiumCommand));
            }
        }
        /// <summary>
        /// 关闭窗体 
        /// </summary>
        private ICommand closeCommand;
        public ICommand CloseCommand
        {
            get => closeCommand;
            set
            {
                if (Equals(closeCommand, value))
                    return;
                closeCommand = value;
                this.OnPropertyChanged(nameof(CloseCommand));
            }
        }

        /// <summary>
        /// 数据库清理任务
        /// </summary>
        private Task _DataBaseHandleTask;
        /// <summary>
        /// 提供事件聚合器
        /// </summary>
        private readonly IEventAggregator _ea;
        /// <summary>
        /// 项目结果服务
        /// </summary>
        private readonly IProjectResultService _projectResultService;
        /// <summary>
        /// 日志服务
        /// </summary>
        private readonly ILogService _logService;
        /// <summary>
        /// 日志服务
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// 终止借口
        /// </summary>
        private readonly CancellationTokenSource _stopToken = new CancellationTokenSource();

        /// <summary>
        /// 是否已注册
        /// </summary>
        private bool isRegistered = false;
        /// <summary>
        /// 是否已注册
        /// </summary>
        public bool IsRegistered
        {
            get => isRegistered;
            set
            {
                if (isRegistered == value)
                    return;
                isRegistered = value;
                this.OnPropertyChanged(nameof(IsRegistered));
            }
        }

        /// <summary>
        /// IsRegistered must be set before InitMenus, which reads it to choose the menu. The
        /// commands and the cleanup loop are created even when InitMenus throws, because that
        /// exception is only logged.
        /// </summary>
        public MainViewModel(ILicenseService licenseService, IEventAggregator ea, IProjectResultService projectResultService, ILogService logService, ILogger logger)
        {
            _ea = ea;
            _projectResultService = projectResultService;
            _logService = logService;
            _logger = logger;
            // Every exception that escapes on any thread of the AppDomain is passed as text to
            // App.HandleException.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            (bool valid, DateTime? lastTime) = licenseService.ValidateRegisterInfo();
            IsRegistered = valid;
            try
            {
                InitMenus();
            }
            catch (Exception ex)
            {
                // Startup continues after a menu error and keeps the items added before it failed.
                _logger.LogInformation("启动Main应用-InitMenus错误:" + ex.Message);
                _logger.LogInformation("启动Main应用-InitMenus错误Stack:" + ex.StackTrace);
            }
            CloseCommand = new DelegateCommand(CloseApplication);
            MiniMiumCommand = new DelegateCommand<Window>(MiniMiumApplication);
            OpenMenuCommand = new DelegateCommand<string>(OpenMenu);
            // Starts the cleanup loop immediately; its counter begins at 0, so the first purge
            // runs at once.
            DataBaseHandleTask();
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // A null argument or exception object yields a null message, which is still passed on.
            var msg = e?.ExceptionObject?.ToString();
            App.HandleException(msg);
        }

        /// <summary>
        /// 菜单列表
        /// </summary>
        private List<MenuItemModel> menuItems;

        /// <summary>
        /// 菜单列表
        /// </summary>
        public List<MenuItemModel> MenuItems
        {
            get => menuItems;
            set
            {
                if (Equals(menuItems, value))
                    return;
                menuItems = value;
                this.OnPropertyChanged(nameof(MenuItems));
            }
        }

        /// <summary>
        /// 初始化菜单项
        /// </summary>
        private void InitMenus()
        {
            // MenuItems is a plain List, so only this assignment notifies the view; the Add calls
            // below raise no collection-change events.
            MenuItems ??= new List<MenuItemModel>();
            var home = new MenuItemModel();
            var system = new MenuItemModel();
            var help = new MenuItemModel();

            home.Header = "系统功能";
            home.IconCode = "\xE8A7";
            MenuItems.Add(home);

            system.Header = "配置功能";
            system.IconCode = "\xE64C";
            MenuItems.Add(system);

            help.Header = "帮助";
            help.IconCode = "\xE64C";
            MenuItems.Add(help);
            //关于
            var hlpAbout = new MenuItemModel() { Title = "帮助", Header = "关于", TargetView = "HelpView", IsClosable = true, OpenViewCommand = new DelegateCommand<MenuItemModel>(OpenView) };
            help.Children.Add(hlpAbout);

            // An unregistered copy opens only the About page and returns before the working pages
            // are added and before OpenMenuEvent is subscribed, so menu requests from other views
            // then do nothing.
            if (!IsRegistered)
            {
                OpenView(hlpAbout);
                return;
            }
            //条码监控
            var menuMonitor = new MenuItemModel() { Title = "系统功能", Header = "条码匹配", TargetView = "BarcodeView", IsClosable = false, OpenViewCommand = new DelegateCommand<MenuItemModel>(OpenView) };
            home.Children.Add(menuMonitor);
            //历史日志
            var menuHistory = new MenuItemModel() { Title = "系统功能", Header = "历史日志", TargetView = "LogHistoryView", IsClosable = true, OpenViewCommand = new DelegateCommand<MenuItemModel>(OpenView) };
            home.Children.Add(menuHistory);
            //项目配置
            var menuConfig = new MenuItemModel() { Title = "配置", Header = "项目配置", TargetView = "ProjectConfigView", IsClosable = true, OpenViewCommand = new DelegateCommand<MenuItemModel>(OpenView) };
            system.Children.Add(menuConfig);

            // The barcode page opens first at startup and, being not closable, cannot be removed
            // by ClosePage.
            OpenView(menuMonitor);

            // Other views open a page by publishing a menu header, which OpenMenu resolves against
            // the child items built above.
            _ea.GetEvent<OpenMenuEvent>().Subscribe(res => OpenMenu(res));
        }

        /// <summary>
        /// 界面列表
        /// </summary>
        private ObservableCollection<PageItemModel> pages = new ObservableCollection<PageItemModel>();

        /// <summary>
        /// 界面列表
        /// </summary>
        public ObservableCollection<PageItemModel> Pages
        {
            get => pages;
            set
            {
                if (Equals(pages, value))
                    return;
                pages = value;
                this.OnPropertyChanged(nameof(Pages));
            }
        }

        /// <summary>
        /// 打开菜单
        /// </summary>
        /// <param name="menuName"></param>
        private void OpenMenu(string menuName)
        {
            // Tabs are matched by header text, so an existing tab is only reselected. Unlike
            // OpenView, this path leaves HeaderTitle and HeaderChild unchanged and does not catch
            // errors from creating the view.
            var page = Pages.ToList().FirstOrDefault(p => p.Header == menuName);

            // Only the children of the top-level groups are searched. A header found nowhere
            // leaves menu null, and then nothing opens unless a tab with that header already
            // exists.
            var menus = MenuItems.FirstOrDefault(p => p.Children.Any(m => m.Header == menuName));
            var menu = menus?.Children.FirstOrDefault(n => n.Header == menuName);

            if (page == null)
            {
                if (menu == null)
                    return;
                // TargetView is the bare class name within the Views namespace of this assembly.
                // For example, BarcodeView resolves Prirelin.Wpf.Barcodes.Views.BarcodeView, which
                // is created through its parameterless constructor.
                var type = Assembly.GetExecutingAssembly().GetType($"Prirelin.Wpf.Barcodes.Views.{menu.TargetView}");
                if (type == null)
                {
                    MessageBox.Show("无视图" + menu.TargetView);
                    return;
                }
                var view = Activator.CreateInstance(type);
                if (view != null)
                    Pages.Add(new PageItemModel()
                    {
                        IsClosable = menu.IsClosable,
                        Header = menu.Header,
                        PageView = view,
                        IsSelected = true,
                        CloseTabCommand = new DelegateCommand<PageItemModel>(page => { ClosePage(page); })
                    });
            }
            else
                page.IsSelected = true;
        }


        /// <summary>
        /// 设置标题
        /// </summary>
        private string headerTitle;

        /// <summary>
        /// 设置标题
        /// </summary>
        public string HeaderTitle
        {
            get => headerTitle;
            set
            {
                if (string.Equals(headerTitle, value, StringComparison.Ordinal))
                    return;
                headerTitle = value;
                this.OnPropertyChanged(nameof(HeaderTitle));
            }
        }
        /// <summary>
        /// 设置标题
        /// </summary>
        private string headerChild;

        /// <summary>
        /// 设置标题
        /// </summary>
        public string HeaderChild
        {
            get => headerChild;
            set
            {
                if (string.Equals(headerChild, value, StringComparison.Ordinal))
                    return;
                headerChild = value;
                this.OnPropertyChanged(nameof(HeaderChild));
            }
        }

        /// <summary>
        /// 打开视图
        /// </summary>
        /// <param name="menu"></param>
        private void OpenView(MenuItemModel menu)
        {
            // The header bar changes before the lookup, so it shows the requested item even if its
            // view type is missing. For example, the barcode item yields HeaderTitle equal to its
            // Title and HeaderChild equal to "/" plus its Header.
            HeaderTitle = menu.Title;
            HeaderChild = "/" + menu.Header;

            // A tab with the same header is reselected instead of created, so each header has at
            // most one tab.
            var page = Pages.ToList().FirstOrDefault(p => p.Header == menu.Header);

            if (page == null)
            {
                var type = Assembly.GetExecutingAssembly().GetType($"Prirelin.Wpf.Barcodes.Views.{menu.TargetView}");
                if (type == null)
                {
                    MessageBox.Show("无视图" + menu.TargetView);
                    return;

                }

                // Errors from creating the view, including those thrown by its constructor, are
                // logged and shown rather than passed on to the command.
                try
                {
                    var view = Activator.CreateInstance(type);
                    if (view != null)
                        Pages.Add(new PageItemModel()
                        {
                            IsClosable = menu.IsClosable,
                            Header = menu.Header,
                            PageView = view,
                            IsSelected = true,
                            CloseTabCommand = new DelegateCommand<PageItemModel>(ClosePage)
                        });
                }
                catch (Exception ex)
                {
                    _logger.LogInformation("OpenView出错： " + ex.Message + " ");

                    MessageBox.Show("OpenView出错:" + ex.Message);
                }
            }
            else
                page.IsSelected = true;
        }

        /// <summary>
        /// 关闭界面
        /// </summary>
        /// <param name="page"></param>
        private void ClosePage(PageItemModel page)
        {
            // Pages marked not closable ignore the command. Listeners get the header first, then
            // the UI thread blocks for 100 ms before the page leaves Pages.
            if (page.IsClosable)
            {
                _ea.GetEvent<CloseTabItemEvent>().Publish(page.Header);
                Task.Delay(100).Wait();
                Pages.Remove(page);
            }
        }

        /// <summary>
        /// 关闭应用程序
        /// </summary>
        private void CloseApplication()
        {
            // Subscribers hear of the shutdown before the token is cancelled. Cancelling ends the
            // cleanup loop's current wait, StopDataBaseTask then waits up to five seconds for the
            // loop, and only then does WPF shut down.
            _ea.GetEvent<CloseAppEvent>().Publish(true);
            _stopToken.Cancel();
            StopDataBaseTask();
            Thread.Sleep(100);
            System.Windows.Application.Current.Shutdown();
        }

        /// <summary>
        /// 最小化软件
        /// </summary>
        /// <param name="window"></param>
        private void MiniMiumApplication(Window window)
        {
            // A missing window parameter is ignored.
            if (window == null)
                return;
            window.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 启动数据线程清理
        /// </summary>
        private void DataBaseHandleTask()
        {
            // The loop runs on its own long-running thread. The token given to StartNew only keeps
            // the loop from starting if the token is already cancelled.
            _DataBaseHandleTask = Task.Factory.StartNew(() =>
            {
                int count = 0;
                while (!_stopToken.Token.IsCancellationRequested)
                {
                    // Each pass waits one minute, so counts 0, 60, 120 and so on trigger a purge
                    // at startup and then about every hour.
                    if (count % 60 == 0)
                        ClearDatabase();
                    try
                    {
                        // Cancellation makes this Wait throw; the empty catch absorbs it, count
                        // stays unchanged, and the loop condition then ends the loop.
                        Task.Delay(60 * 1000, _stopToken.Token).Wait();
                        count += 1;
                    }
                    catch
                    {
                    }
                }
            }, _stopToken.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }

        /// <summary>
        /// 清理数据库
        /// </summary>
        private void ClearDatabase()
        {
            try
            {
                // Rows and files older than AppConsts.DbSavedDays days before now are removed; for
                // example, with 30 days, anything dated before now minus 30 days goes.
                var limitDate = DateTime.Now.AddDays(-AppConsts.DbSavedDays);
                // The async deletes are waited on synchronously on the loop thread, and each
                // message is logged only when its delete returns true.
                if (_logService.DeleteAsync(m => m.CreateTime < limitDate).GetAwaiter().GetResult())
                    _logger.LogInformation($"清理日志时间为{DateTime.Now}, 日期在{limitDate}前的数据被清理");
                if (_projectResultService.DeleteAsync(m => m.CreateTime < limitDate).GetAwaiter().GetResult())
                    _logger.LogInformation($"清理作业记录时间为{DateTime.Now}, 日期在{limitDate}前的数据被清理");
                // Only files directly in DataLogs are checked. If the folder does not exist,
                // GetFiles throws, and the catch logs it after the database deletes have already
                // run.
                var files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "DataLogs"));
                DeleteFiles(limitDate, files?.ToArray());
            }
            catch (Exception ex)
            {
                // The error is logged and swallowed, so the loop keeps running and tries again at
                // the next hourly pass.
                _logger.LogError($"清理数据库时间为{DateTime.Now}出错:{ex.Message}", ex.StackTrace ?? string.Empty);
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="files"></param>
        private void DeleteFiles(DateTime limitDate, params string[] files)
        {
            // An empty or null list deletes nothing.
            if (files == null || files.Length == 0)
                return;
            foreach (var item in files)
            {
                FileInfo file = new FileInfo(item);
                // Age is judged by last write time. One failing delete throws and skips the
                // remaining files.
                if (file.LastWriteTime < limitDate)
                    file.Delete();
            }
        }

        /// <summary>
        /// 关闭数据库清理任务
        /// </summary>
        private void StopDataBaseTask()
        {
            try
            {
                // The loop exits normally after cancellation, so Wait usually returns true once
                // the current pass ends. A purge still running after five seconds, or a task that
                // was never created, logs the timeout message, and shutdown proceeds either way.
                if (_DataBaseHandleTask?.Status != TaskStatus.Canceled)
                    if (_DataBaseHandleTask?.Wait(5 * 1000) ?? false)
                        _logger.LogInformation("数据库清理线程已经停止");
                    else
                        _logger.LogInformation("数据库清理线程已经超时");
            }
            catch
            {
            }
        }

        /// <summary>
        /// 切换语言栏
        /// </summary>
        public ICommand SetLangCommand
        {
            // Each read builds a new command that opens LangView with a localized title and
            // ignores the dialog result.
            get => new DelegateCommand(() =>
            {
                DialogParameters parameters = new DialogParameters();
                parameters.Add("title", PrismProvider.LanguageManager["设置语言类型"]);
                PrismProvider.DialogService.ShowDialog("LangView", parameters, callback =>
                {

                });
            });
        }
    }
}
