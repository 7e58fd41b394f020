/*
 * Shows stored log records one page at a time in a dialog. RefreshLog asks the log service for a
 * page by PageIndex and PageSize, derives TotalPages from the returned total, and refills LogList
 * on the UI thread with mapped LogRecord rows numbered from 1. The previous and next commands step
 * PageIndex, clamp it to the valid range and reload, while RefreshLogsCommand jumps back to page
 * 1. The constructor loads page 1 once, so the list is filled before the dialog opens.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Mapster;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace Prirelin.Wpf.Barcodes.ViewModels
{
    public class LogHistoryViewModel : ObservableObject, IDialogAware
    {
        private readonly prirelin.net.vi.interfaces.ILogService _logService;
        private string _logs;
        private int _refreshInterval;
        private int _logSize;

        /// <summary>
        /// Backed by LogListBind, whose initializer runs before the constructor body, so the
        /// constructor's first RefreshLog already has a collection to fill.
        /// </summary>
        public ObservableCollection<Models.LogRecord> LogList
        {
            get { return LogListBind; }
            set
            {
                if (Equals(LogListBind, value))
                {
                    return;
                }

                LogListBind = value;
                OnPropertyChanged(nameof(LogList));
            }
        }

        public string Logs
        {
            get { return _logs; }
            set
            {
                if (!string.Equals(_logs, value, StringComparison.Ordinal))
                {
                    SetProperty(ref _logs, value);
                }
            }
        }

        /// <summary>
        /// 框框刷新日志周期
        /// </summary>
        public int RefreshInterval
        {
            get { return _refreshInterval; }
            set
            {
                if (_refreshInterval == value)
                {
                    return;
                }

                SetProperty(ref _refreshInterval, value);
            }
        }

        public event Action<IDialogResult> RequestClose;

        /// <summary>
        /// 框框展示最大日志容量
        /// </summary>
        public int LogSize
        {
            get { return _logSize; }
            set
            {
                if (_logSize == value)
                {
                    return;
                }

                SetProperty(ref _logSize, value);
            }
        }

        private ObservableCollection<Models.LogRecord> LogListBind = new ObservableCollection<Models.LogRecord>();

        public LogHistoryViewModel(prirelin.net.vi.interfaces.ILogService logService)
        {
            _logService = logService;
            // PageSize has to be set before the first RefreshLog, which passes it to the query.
            RefreshInterval = 1;
            LogSize = 512;
            PageSize = 20;
            PageIndex = 1;
            PagePreCommand = new RelayCommand(() =>
            {
                // Going back from page 1 gives 0, which the next line lifts back to 1.
                PageIndex -= 1;
                PageIndex = PageIndex < 1 ? 1 : PageIndex;
                RefreshLog(PageIndex);
            });
            PageNexCommand = new RelayCommand(() =>
            {
                PageIndex += 1;
                // With 45 records and 20 per page, TotalPages is 3, so moving on from page 3 gives
                // 4, clamped to 3. With no records, TotalPages is 0, the clamp gives 0, and the
                // next line makes it 1.
                PageIndex = PageIndex > TotalPages ? TotalPages : PageIndex;
                PageIndex = PageIndex == 0 ? 1 : PageIndex;
                RefreshLog(PageIndex);
            });

            RefreshLog(PageIndex);
        }

        public ICommand RefreshLogsCommand
        {
            get
            {
                // The TextBox parameter is not used; the command only resets to page 1 and
                // reloads.
                return new DelegateCommand<TextBox>(txt =>
                {
                    PageIndex = 1;
                    RefreshLog(PageIndex);
                });
            }
        }

        private void RefreshLog(long index)
        {         
            // 数据库日志查询
            var list = _logService.GetPagedInfoListAsync(index, PageSize, "Id", true).GetAwaiter().GetResult();
            // Multiplying by 1.0 forces a floating-point division before the ceiling: a Total of
            // 45 with a PageSize of 20 gives 2.25, rounded up to 3 pages, where integer division
            // would give 2.
            TotalPages = (long)Math.Ceiling(list.Total * 1.0 / list.PageSize);
            // When the page comes back without rows, LogList is left as it was.
            if (list?.Data?.Count > 0)
            {
                // LogList is bound to the view, so it is changed through the dispatcher to run on
                // the UI thread.
                App.Current.Dispatcher.Invoke(() =>
                {
                    LogList.Clear();
                    int sn = 0;
                    foreach (var item in list.Data)
                    {
                        var logModel = item.Adapt<Models.LogRecord>();
                        // Index restarts at 1 on every page, so it numbers rows within the page,
                        // not across all records.
                        logModel.Index = ++sn;
                        LogList.Add(logModel);
                    }
                });
            }
        }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
        }

        private long _pageSize;

        public long PageSize
        {
            get { return _pageSize; }
            set
            {
                if (_pageSize == value)
                {
                    return;
                }
                _pageSize = value;
                // RefreshLogsCommand's getter returns a new command on each read, so raising its
                // change makes bound controls fetch a fresh one.
                OnPropertyChanged(nameof(RefreshLogsCommand));
                OnPropertyChanged(nameof(PageSize));
            }
        }

        private long _totalPages;

        public long TotalPages
        {
            get { return _totalPages; }
            set
            {
                if (_totalPages == value)
                {
                    return;
                }
                _totalPages = value;
                OnPropertyChanged(nameof(TotalPages));
            }
        }

        private long _pageIndex;

        public long PageIndex
        {
            get
            {
                return _pageIndex;
            }
            set
            {
                if (_pageIndex == value)
                {
                    return;
                }

                _pageIndex = value;
                OnPropertyChanged(nameof(RefreshLogsCommand));
                OnPropertyChanged(nameof(PageIndex));
            }
        }

        private ICommand _pagePreCommand;
        public ICommand PagePreCommand
        {
            get { return _pagePreCommand; }
            set
            {
                if (Equals(_pagePreCommand, value))
                {
                    return;
                }

                _pagePreCommand = value;
                OnPropertyChanged(nameof(PagePreCommand));
            }
        }

        private ICommand _pageNexCommand;
        public ICommand PageNexCommand
        {
            get { return _pageNexCommand; }
            set
            {
                if (Equals(_pageNexCommand, value))
                {
                    return;
                }

                _pageNexCommand = value;
                OnPropertyChanged(nameof(PageNexCommand));
            }
        }

        public string Title => "日志记录";
    }
}
