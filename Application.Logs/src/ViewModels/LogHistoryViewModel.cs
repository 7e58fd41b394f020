/*
 * Shows stored log rows page by page in a dialog, optionally filtered by text matched inside each
 * row's Logger field. RefreshLog is the single query path: it reads PageIndex, PageSize and
 * Barcode, fetches one page with the highest Id first, and recomputes TotalPages from a separate
 * count. It then refills LogList on the UI thread. The previous and next commands move PageIndex
 * within 1..TotalPages before refreshing, and the refresh command resets to page 1 when a filter
 * is set. The constructor sets a page size of 20 and page 1, then loads the first page.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Application.Share.Attributes;
using Application.Share.Events;
using Prirelin.Net.Entities.Logs;
using Cores.Ioc;
using CommunityToolkit.Mvvm.ComponentModel;
using Loggers;
using Mapster;
using NLog;
using Prism.Events;
using Prism.Services.Dialogs;
using Prism.Commands;
using System.Windows.Controls;
using System.Windows;

namespace Application.Logs.ViewModels
{
    /// <summary>
    /// Display row that Mapster fills by matching member names from a stored Log. Index is the
    /// row's 1-based position within the current page, not its database id.
    /// </summary>
    public record LogRecord
    {
        public int Index { get; set; }
        public string? Application { get; set; }
        public DateTime? LoggedTime { get; set; }
        public string? Level { get; set; }
        public string? Message { get; set; }
        public string? Logger { get; set; }
        public string? Callsite { get; set; }
        public string? Exception { get; set; }
        public DateTime? CreateTime { get; set; }
    }

    [MenuItem(Title = "日志功能", Header = "历史日志", TargetView = "Application.Logs.Views.LogHistoryView")]
    public class LogHistoryViewModel : DialogViewModelBase
    {

        //日志列表
        private ObservableCollection<LogRecord> _logList = new();

        /// <summary>
        /// 日志列表
        /// </summary>
        public ObservableCollection<LogRecord> LogList
        {
            get => _logList; set
            {
                if (object.Equals(this._logList, value))
                    return;
                this._logList = value;
                OnPropertyChanged(nameof(LogList));
            }
        }

        //批次列表
        private ObservableCollection<int> _pageSizes = new();

        /// <summary>
        /// 批次列表
        /// </summary>
        public ObservableCollection<int> PageSizes
        {
            get => _pageSizes; set
            {
                if (object.Equals(this._pageSizes, value))
                    return;
                this._pageSizes = value;
                OnPropertyChanged(nameof(PageSizes));
            }
        }

        //条码
        private string _barcode;

        /// <summary>
        /// Text searched for inside Logger; blank or whitespace means no filter. Setting it does
        /// not requery, so the refresh command must run afterwards.
        /// </summary>
        public string Barcode
        {
            get => _barcode; set
            {
                if (string.Equals(this._barcode, value))
                    return;
                this._barcode = value;
                // Also raises a change notice for RefreshLogsCommand, whose getter builds a new
                // command on each read, so bindings fetch a fresh instance.
                OnPropertyChanged(nameof(RefreshLogsCommand));
                OnPropertyChanged(nameof(Barcode));
            }
        }

        private int _pageSize;
        private int _totalPages;
        private int _pageIndex;
        private ICommand _pagePreCommand;
        private ICommand _pageNexCommand;

        /// <summary>
        /// 构造
        /// </summary>
        public LogHistoryViewModel()
        {
            //参数
            PageSize = 20;
            // Set before the first query in this constructor, because the skip count is computed
            // from it.
            PageIndex = 1;
            PagePreCommand = new DelegateCommand(() =>
            {
                // Stepping back from page 1 gives 0, which is clamped back to 1, so page 1 is
                // simply reloaded.
                PageIndex -= 1;

                //边界
                PageIndex = PageIndex < 1 ? 1 : PageIndex;

                //刷新
                RefreshLog(PageIndex);
            });

            PageNexCommand = new DelegateCommand(() =>
            {

                // Example: with TotalPages 3 and PageIndex 3, the step gives 4, clamped to 3. With
                // no matching rows TotalPages is 0, the clamp gives 0, and the next check restores
                // 1.
                PageIndex += 1;

                //如果刷新的页大于总数，就刷新最后一个
                PageIndex = PageIndex > TotalPages ? TotalPages : PageIndex;

                //不能为0
                PageIndex = PageIndex == 0 ? 1 : PageIndex;

                //刷新
                RefreshLog(PageIndex);
            });

            //刷新
            RefreshLog(PageIndex);

            // The size choices are added after the first load, which has already used PageSize 20.
            PageSizes.Add(20);
            PageSizes.Add(50);
            PageSizes.Add(100);
        }


        /// <summary>
        /// This command and ClearBarcodeCommand only empty the filter; the list keeps its rows
        /// until the next refresh.
        /// </summary>
        public ICommand LogConfigCommand => new DelegateCommand<TextBox>((txt) =>
                                       {
                                           Barcode = string.Empty;
                                       });

        public ICommand ClearBarcodeCommand => new DelegateCommand<TextBox>((txt) =>
        {
            Barcode = string.Empty;
        });

        /// <summary>
        /// 刷新日志
        /// </summary>
        public ICommand RefreshLogsCommand => new DelegateCommand<TextBox>((txt) =>
        {
            //清空页面索引
            if (!string.IsNullOrWhiteSpace(Barcode))
                PageIndex = 1;
            // Without a filter, the current page is reloaded as it is.
            RefreshLog(PageIndex);
        });


        /// <summary>
        /// 刷新
        /// </summary>
        private void RefreshLog(int index)
        {

            //数据
            var records =
                string.IsNullOrWhiteSpace(Barcode) ?
                PrismProvider.DB.Queryable<Log>().OrderByDescending(m => m.Id)
                                                                  .Skip((PageIndex - 1) * PageSize)
                                                                .Take(PageSize).ToList()
                                                  : PrismProvider.DB.Queryable<Log>().Where(m => m.Logger != null && m.Logger.Contains(Barcode))
                                                                    .OrderByDescending(m => m.Id)
                                                                   .Skip((PageIndex - 1) * PageSize)
                                                                .Take(PageSize).ToList();
            //总记录数
            int totalCount = string.IsNullOrWhiteSpace(Barcode) ?
                PrismProvider.DB.Queryable<Log>().Count()
                             :
                PrismProvider.DB.Queryable<Log>().Where(m => m.Logger != null && m.Logger.Contains(Barcode)).Count();


            //总行数
            TotalPages = (int)Math.Ceiling(totalCount * 1.0 / PageSize);

            // Example: with 45 matching rows and PageSize 20, page 3 skips 40 rows and takes the
            // last 5, and TotalPages is ceil(45 / 20) = 3. An empty page returns before clearing,
            // so LogList keeps the previous rows while TotalPages is already updated, for example
            // to 0 when the filter matches nothing.
            if (records == null || records.Count == 0)
                return;

            //用dispaly处理，加快显示
            PrismProvider.Dispatcher.Invoke(() =>
            {
                //清空
                LogList.Clear();
                // Numbering restarts at 1 for every page.
                int index = 0;
                foreach (var item in records)
                {
                    var record = item.Adapt<LogRecord>();
                    record.Index = ++index;
                    LogList.Add(record);
                }
            });
        }

        /// <summary>
        /// 分页数
        /// </summary>
        public int PageSize
        {
            // Changing the size does not requery. PageIndex is kept as it is, so the next refresh
            // skips (PageIndex - 1) pages of the new size.
            get => _pageSize; set
            {
                if (_pageSize == value)
                    return;
                _pageSize = value;
                OnPropertyChanged(nameof(RefreshLogsCommand));
                OnPropertyChanged(nameof(PageSize));
            }
        }
        /// <summary>
        /// 总共页
        /// </summary>
        public int TotalPages
        {
            // Set only by RefreshLog; it is 0 when no rows match.
            get => _totalPages;
            set
            {
                if (_totalPages == value)
                    return;

                _totalPages = value;
                OnPropertyChanged(nameof(TotalPages));
            }
        }
        /// <summary>
        /// 页面索引
        /// </summary>
        public int PageIndex
        {
            // Setting the index loads no page by itself; RefreshLog must follow.
            get => _pageIndex; set
            {
                if (_pageIndex == value)
                    return;
                _pageIndex = value;

                OnPropertyChanged(nameof(RefreshLogsCommand));
                OnPropertyChanged(nameof(PageIndex));
            }
        }

        /// <summary>
        /// 上一页
        /// </summary>
        public ICommand PagePreCommand
        {
            get => _pagePreCommand; set
            {
                if (object.Equals(_pagePreCommand, value))
                    return;
                _pagePreCommand = value;
                OnPropertyChanged(nameof(PagePreCommand));
            }
        }

        /// <summary>
        /// 下一页
        /// </summary>
        public ICommand PageNexCommand
        {
            get => _pageNexCommand; set
            {
                if (object.Equals(_pageNexCommand, value))
                    return;

                _pageNexCommand = value;
                OnPropertyChanged(nameof(PageNexCommand));
            }
        }
    }
}
