/*
 * Runs the main window. It checks registration first, builds the left menu by reflecting over
 * attributed types, and keeps the open tabs in Pages. A menu leaf calls OpenView, and
 * OpenMenuEvent calls OpenMenu. Both reselect an existing tab that has the same Chinese key;
 * otherwise they resolve a view type by name across the referenced assemblies, create it, and
 * append a PageItemModel. Each tab's close command routes to ClosePage. SetLanguageEvent rebuilds
 * the title and translates the tab headers again, but only after LoadedEventCommand has captured
 * the TabControl.
 */
using Application.Main.Models;
using Application.Main.Views;
using Application.Share.Attributes;
using Application.Share.Events;
using Application.Share.Loggers;
using Prirelin.Net.Entities;
using CommunityToolkit.Mvvm.ComponentModel;
using Cores;
using Cores.Events;
using Cores.Extensions;
using Cores.Ioc;
using Cores.Liscenses;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Application.Main.ViewModels
{
    public class MainWorkViewModel : ObservableObject
    {
        public string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                    return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }


        public ICommand MiniMiumCommand
        {
            get => _miniMiumCommand;
            set
            {
                if (Equals(_miniMiumCommand, value))
                    return;
                _miniMiumCommand = value;
                OnPropertyChanged(nameof(MiniMiumCommand));
            }
        }

        public ICommand CloseCommand
        {
            get => _closeCommand;
            set
            {
                if (Equals(_closeCommand, value))
                    return;
                _closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        /// <summary>
        /// Visible only when ProjectType is 1. Otherwise it is Hidden, which in WPF still keeps the
        /// element's layout space.
        /// </summary>
        public Visibility Project1
        {
            get => _project1;
            set
            {
                if (_project1 == value)
                    return;
                _project1 = value;
                OnPropertyChanged(nameof(Project1));

            }
        }

        /// <summary>
        /// Starts as an empty collection, because _initMenus calls OpenView from the constructor,
        /// which adds to Pages before any setter has run.
        /// </summary>
        private ObservableCollection<PageItemModel> _pages = new ObservableCollection<PageItemModel>();
        private string _title;
        private ICommand _miniMiumCommand;
        private ICommand _closeCommand;
        private readonly ILicenseService _licenseService;
        private readonly IEventAggregator _ea;
        private Visibility _project1;
        /// <summary>
        /// Set only by LoadedEventCommand. It stays null until the view has loaded, and while it is
        /// null the language handler skips the tabs.
        /// </summary>
        private TabControl _tabControl;
        private List<MenuItemModel> _menuItems;
        private string _headerTitle;
        private string _headerChild;

        public MainWorkViewModel(IEventAggregator ea, ILicenseService licenseService)
        {
            _licenseService = licenseService;
            _ea = ea;
            // The flag from this first check decides two things: whether the registration dialog
            // opens, and whether the menus are built further down.
            var (licensedCorrect, registerDate) = _licenseService.ValidateRegisterInfo();
            if (!licensedCorrect)
            {
                IDialogParameters parameters = new DialogParameters();
                parameters.Add("title", PrismProvider.LanguageManager["新用户注册"]);
                // The callback checks registration a second time. If it still fails, it shows the
                // failure message and ends the process with exit code 0.
                PrismProvider.DialogService.ShowDialog("HelpView", parameters, callback =>
                {
                    if (!_licenseService.ValidateRegisterInfo().Item1)
                    {
                        MessageBox.Show(PrismProvider.LanguageManager["注册失败消息"], PrismProvider.LanguageManager["注册失败"], MessageBoxButton.OK, MessageBoxImage.Information);
                        System.Environment.Exit(0);
                    }
                });
            }


            CloseCommand = new DelegateCommand(CloseApplication);
            MiniMiumCommand = new DelegateCommand(_miniMiumApplication);

            // licensedCorrect still holds the first check's result. Menus are built only when
            // registration was already valid, and MenuItems stays null otherwise.
            if (licensedCorrect)
            {
                _initMenus();
            }

            // Tab headers are translated from HeaderChinese, because Header already holds
            // translated text. The dynamic access works because every item in Pages is a
            // PageItemModel exposing both properties.
            PrismProvider.EventAggregator.GetEvent<SetLanguageEvent>().Subscribe(() =>
            {
                // ProjectType 1 selects one prefix key and any other value selects the other. The
                // project name also goes through LanguageManager. The same expression sets the
                // first title at the end of the constructor, so change both together.
                Title = $"{(PrismProvider.ProjectType == 1?PrismProvider.LanguageManager["互利"] :PrismProvider.LanguageManager["belvonix"])}({PrismProvider.LanguageManager[PrismProvider.ProjectName]}){PrismProvider.LanguageManager["分档调度系统"]} V1.16.1";
                if (_tabControl is null)
                    return;
                foreach (dynamic item in _tabControl.ItemsSource)
                {
                    item.Header = PrismProvider.LanguageManager[item.HeaderChinese];
                }
            });
            Project1 = PrismProvider.ProjectType == 1 ? Visibility.Visible : Visibility.Hidden;
            Title = $"{(PrismProvider.ProjectType == 1 ? PrismProvider.LanguageManager["互利"] : PrismProvider.LanguageManager["belvonix"])}({PrismProvider.LanguageManager[PrismProvider.ProjectName]}){PrismProvider.LanguageManager["分档调度系统"]} V1.16.1";
        }

        /// <summary>
        /// Returns a new command on each get. When run with the loaded MainWorkView, it stores that
        /// view's tabControl for the language handler.
        /// </summary>
        public ICommand LoadedEventCommand
        {
            get
            {
                return new DelegateCommand<MainWorkView>(view =>
                {
                    _tabControl = view.tabControl;
                });
            }
        }

        public List<MenuItemModel> MenuItems
        {
            get => _menuItems;
            set
            {
                if (Equals(_menuItems, value))
                    return;
                _menuItems = value;
                OnPropertyChanged(nameof(MenuItems));
            }
        }

        /// <summary>
        /// Works through each referenced assembly in turn. Types whose MenuItemAttribute has
        /// IsParent true become top-level items. Types with IsParent false become children of a
        /// parent when their attribute Title equals that parent's Header. Matching happens only
        /// inside one assembly, so a child is attached only to a parent declared in the same
        /// assembly. Parent items get no OpenViewCommand.
        /// </summary>
        private void _initMenus()
        {
            MenuItems = new List<MenuItemModel>();
            var assemblies = AssExtensions.GetReferanceAssemblies();
            foreach (var ass in assemblies)
            {
                var classVMs = ass.GetTypes().Where(m => m.IsDefined(typeof(MenuItemAttribute), false));
                if (classVMs != null && classVMs.Count() > 0)
                {
                    var mens = classVMs.Where(m => m.IsDefined(typeof(MenuItemAttribute), false) && m.GetCustomAttribute<MenuItemAttribute>().IsParent == true);
                    var subs = classVMs.Where(m => m.IsDefined(typeof(MenuItemAttribute), false) && m.GetCustomAttribute<MenuItemAttribute>().IsParent == false);
                    if (mens != null && mens.Count() > 0)
                    {
                        foreach (var item in mens)
                        {
                            var att = item.GetCustomAttribute<MenuItemAttribute>();
                            if (att == null)
                                continue;
                            // Header and HeaderChinese both receive the raw attribute text, and
                            // HeaderChinese is the key later passed to LanguageManager.
                            MenuItemModel menu = new MenuItemModel()
                            {
                                Header = att.Header,
                                HeaderChinese = att.Header,
                                IconCode = att.IconCode,
                            };
                            MenuItems.Add(menu);

                            if (subs != null && subs.Count() > 0)
                            {
                                // For example, a parent with Header "P" collects every non-parent
                                // type whose attribute Title is "P". A child titled "Q" is dropped
                                // unless a parent "Q" exists in the same assembly.
                                var subvms = subs.Where(m => m.IsDefined(typeof(MenuItemAttribute), false) && m.GetCustomAttribute<MenuItemAttribute>().Title == att.Header);
                                if (subvms != null && subvms.Count() > 0)
                                {
                                    foreach (var child in subvms)
                                    {
                                        var atchild = child.GetCustomAttribute<MenuItemAttribute>();
                                        if (atchild == null)
                                            continue;

                                        // Title keeps the parent's header so that OpenView can
                                        // show it as HeaderTitle.
                                        var childMenu = new MenuItemModel()
                                        {
                                            Title=att.Header,
                                            Header = atchild.Header,
                                            HeaderChinese = atchild.Header,
                                            TargetView = atchild.TargetView,
                                            IsClosable = atchild.IsClosable,
                                            IsProject=atchild.IsProject,
                                            OpenViewCommand = new DelegateCommand<MenuItemModel>(OpenView)
                                        };
                                        menu.Children.Add(childMenu);
                                    }
                                }
                            }
                        }
                    }
                }

            }

            // This group is added after the reflection loop, so it always sits last in MenuItems.
            var sys = new MenuItemModel()
            {
                Header = PrismProvider.LanguageManager["系统功能"],
                HeaderChinese = "系统功能",
                IconCode = "\uE8A7",
            };
            MenuItems.Add(sys);

            // TargetView is a full type name with no project prefix. IsClosable false makes
            // ClosePage leave this tab open.
            var mainFunction = new MenuItemModel()
            {
                Title = PrismProvider.LanguageManager["系统功能"],
                Header = PrismProvider.LanguageManager["分档主功能"],
                HeaderChinese = "分档主功能",
                TargetView = "Application.Main.Views.MainFunctionView",
                IsClosable = false,
                OpenViewCommand = new DelegateCommand<MenuItemModel>(OpenView)
            };
            sys.Children.Add(mainFunction);
            // Opening this item here means its tab exists from startup, before the view has
            // loaded.
            OpenView(mainFunction);

            // Subscribed only when the menus were built. The payload is a menu name, which
            // OpenMenu compares with the tabs' HeaderChinese and the children's Header.
            _ea.GetEvent<OpenMenuEvent>().Subscribe(res =>
            {
                this.OpenMenu(res);
            });

        }

        public ObservableCollection<PageItemModel> Pages
        {
            get => _pages;
            set
            {
                if (Equals(_pages, value))
                    return;
                _pages = value;
                OnPropertyChanged(nameof(Pages));
            }
        }

        /// <summary>
        /// An existing tab with the same Chinese header is selected instead of opening a duplicate, whatever the
        /// language.
        /// </summary>
        private void OpenMenu(string menuName)
        {
            var openPage = Pages.ToList().FirstOrDefault(p => p.HeaderChinese == menuName);
            // Finds the first parent that has a child with a matching Header, then that child. The
            // result is null when nothing matches, and a null result ends the method below if no
            // tab is open either.
            var menu = MenuItems.FirstOrDefault(p => p.Children.Any(m => m.Header == menuName))?.Children.FirstOrDefault(n => n.Header == menuName);

            if (openPage == null)
            {
                if (menu == null)
                    return;

                var assemblies = AssExtensions.GetReferanceAssemblies();
                Type type = null;
                // IsProject items are looked up under a project-specific prefix. For example,
                // ProjectCountRecordViewName "X" with TargetView "Views.Count" gives
                // "X.Views.Count".
                var viewTypeName = (menu.IsProject ? PrismProvider.ProjectCountRecordViewName + "." : "") + menu.TargetView;
                foreach (var ass in assemblies)
                {
                    if (ass == null)
                        continue;
                    // Assembly.GetType(string) returns null instead of throwing for an unknown
                    // name, so the loop stops at the first assembly that defines the type.
                    type = ass.GetType(viewTypeName);
                    if (type != null)
                        break;
                }
                if (type == null)
                {
                    MessageBox.Show(PrismProvider.LanguageManager["无视图"] + " " + viewTypeName, PrismProvider.LanguageManager["无页面视图"] ?? "");
                    return;
                }
                // Activator.CreateInstance needs a public parameterless constructor. There is no
                // try block here, so an exception from the view's constructor reaches whoever
                // published the event.
                object page = Activator.CreateInstance(type);
                if (page != null)
                {
                    // The header is translated from the Chinese key once, at creation, and the
                    // language handler translates it again later.
                    var pageItem = new PageItemModel
                    {
                        IsClosable = menu.IsClosable,
                        Header = PrismProvider.LanguageManager[menu.HeaderChinese],
                        HeaderChinese = menu.HeaderChinese,
                        PageView = page,
                        IsSelected = true,
                        CloseTabCommand = new DelegateCommand<PageItemModel>(page =>
                        {
                            ClosePage(page);
                        })
                    };
                    Pages.Add(pageItem);
                }
            }
            else
            {
                // An existing tab is only selected again, and no second instance of the view is
                // created.
                openPage.IsSelected = true;
            }
        }
        public string HeaderTitle
        {
            get => _headerTitle;
            set
            {
                if (string.Equals(_headerTitle, value, StringComparison.Ordinal))
                    return;
                _headerTitle = value;
                OnPropertyChanged(nameof(HeaderTitle));
            }
        }
        public string HeaderChild
        {
            get => _headerChild;
            set
            {
                if (string.Equals(_headerChild, value, StringComparison.Ordinal))
                    return;
                _headerChild = value;
                OnPropertyChanged(nameof(HeaderChild));
            }
        }

        /// <summary>
        /// Called by every leaf's OpenViewCommand and once at startup. The breadcrumb is set before
        /// the lookup, so it changes even when the view cannot be found.
        /// </summary>
        private void OpenView(MenuItemModel menu)
        {
            HeaderTitle = menu.Title;
            // For example, Title "A" with Header "B" gives HeaderTitle "A" and HeaderChild " /B".
            HeaderChild =" /" + menu.Header;
            // Tabs are matched by their Chinese header, which a language change leaves as it is.
            var page = Pages.ToList().FirstOrDefault(p => p.HeaderChinese == menu.HeaderChinese);

            if (page == null)
            {
                // Every referenced assembly is searched, as OpenMenu does, so TargetView may name a
                // view of any module.
                Type type = AssExtensions.GetReferanceAssemblies().Select(a => a.GetType(menu.TargetView)).FirstOrDefault(t => t != null);
                // TargetView is used exactly as given here, with no project prefix, so it must be
                // a full type name.
                if (type == null)
                {
                    MessageBox.Show(PrismProvider.LanguageManager["无页面视图"] + " " + menu.TargetView);
                    return;
                }
                // If creating the view fails, the error is logged and shown in a message box, and
                // the exception does not leave the command.
                try
                {
                    object pageView = Activator.CreateInstance(type);
                    if (pageView != null)
                    {
                        Pages.Add(new PageItemModel
                        {
                            IsClosable = menu.IsClosable,
                            Header = PrismProvider.LanguageManager[menu.HeaderChinese],
                            HeaderChinese = menu.HeaderChinese,
                            PageView = pageView,
                            IsSelected = true,
                            CloseTabCommand = new DelegateCommand<PageItemModel>(ClosePage)
                        });
                    }
                }
                catch (Exception ex)
                {
                    LoggerService.LoggerInfo(PrismProvider.LanguageManager["打开页面功能出错"] + "： " + ex.Message + " ");
                    MessageBox.Show(PrismProvider.LanguageManager["打开页面功能出错"] + ":" + ex.Message);
                }
            }
            else
            {
                page.IsSelected = true;
            }
        }

        /// <summary>
        /// Does nothing for tabs whose IsClosable is false, such as the main function tab.
        /// Otherwise it publishes CloseTabItemEvent with the LanguageManager lookup of the
        /// displayed Header, blocks the calling thread for about 100 ms, and then removes the tab
        /// from Pages.
        /// </summary>
        private void ClosePage(PageItemModel page)
        {
            if (page.IsClosable)
            {
                _ea.GetEvent<CloseTabItemEvent>().Publish(PrismProvider.LanguageManager[page.Header]);

                Task.Delay(100).Wait();
                Pages.Remove(page);
            }
        }

        /// <summary>
        /// Publishes CloseAppEvent with true, then sleeps the calling thread for 100 ms before
        /// Application.Shutdown ends the application.
        /// </summary>
        private void CloseApplication()
        {
            // 通知各个angine 关闭。
            PrismProvider.EventAggregator.GetEvent<CloseAppEvent>().Publish(true);

            Thread.Sleep(100);
            System.Windows.Application.Current.Shutdown();


        }

        /// <summary>
        /// Only publishes MiniViewEvent, which has no payload. The window state is not changed in
        /// this method.
        /// </summary>
        private void _miniMiumApplication()
        {
            PrismProvider.EventAggregator.GetEvent<MiniViewEvent>().Publish();
        }

        /// <summary>
        /// Returns a new command on each get, which opens the LangView dialog with a translated
        /// title. The dialog callback is empty, so no result is handled here.
        /// </summary>
        public ICommand SetLangCommand
        {
            get { return new DelegateCommand(() =>
                {
                    IDialogParameters parameters = new DialogParameters();
                    parameters.Add("title", PrismProvider.LanguageManager["设置语言类型"]);
                    PrismProvider.DialogService.ShowDialog("LangView", parameters, callback =>
                    {

                    });
                }); }
        }


        public void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

    }
}
