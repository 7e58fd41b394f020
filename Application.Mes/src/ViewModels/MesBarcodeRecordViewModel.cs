/*
 * Shows stored BarcodeRecord rows page by page for a dialog screen, filtered by barcode and pallet
 * number substrings. The constructor loads the project settings and the first page.
 * RefreshCommand, PagePreCommand and PageNexCommand then move PageIndex and call RefreshRecords.
 * RefreshRecords reads one page plus the total match count and fills RecordModels on the
 * dispatcher. The commands share state with the filter and paging properties and read Barcode,
 * PalletNbr, PageIndex, PageSize and TotalPages at the moment they run, not when they are created.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Application.Mes.Models;
using Application.Share.Attributes;
using Application.Share.Loggers;
using Application.Share.Prisms;
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Entities.Records;
using Cores.Extensions;
using Cores.Ioc;
using CommunityToolkit.Mvvm.ComponentModel;
using Mapster;
using Prism.Commands;

namespace Application.Mes.ViewModels
{
    [MenuItem(Title = "条码绑定功能", Header = "条码绑定功能", IconCode = "\xE8A7",
           TargetView = "Application.Mes.Views.MesBarcodeRecordView")]
    public class MesBarcodeRecordViewModel : DialogViewModelBase
    {
        #region 页面属性
        /// <summary>
        /// 编码记录
        /// </summary>
        public ObservableCollection<BarcodeRecordModel> RecordModels
        {
            get { return _recordModels; }
            set
            {
                // The same collection instance returns early, so no redundant change notification
                // is raised.
                if (Equals(_recordModels, value))
                {
                    return;
                }

                _recordModels = value;

                this.OnPropertyChanged(nameof(RecordModels));
            }
        }

        /// <summary>
        /// 页面数据
        /// </summary>
        public ProjectConfig ProjectData
        {
            get => _project;
            set
            {
                if (Equals(_project, value))
                {
                    return;
                }

                _project = value;
                this.OnPropertyChanged(nameof(ProjectData));
            }
        }

        /// <summary>
        /// 查询条码
        /// </summary>
        public string Barcode
        {
            get => _barcode;
            set
            {
                if (string.Equals(_barcode, value, StringComparison.Ordinal))
                {
                    return;
                }

                _barcode = value;
                // Each command property builds a new command on every get, so raising change for
                // them makes bound controls fetch fresh instances. The filter is read only when a
                // command runs, so typing alone does not query.
                this.OnPropertyChanged(nameof(RefreshCommand));
                this.OnPropertyChanged(nameof(PagePreCommand));
                this.OnPropertyChanged(nameof(PageNexCommand));
                this.OnPropertyChanged(nameof(Barcode));
            }
        }

        /// <summary>
        /// 托号
        /// </summary>
        public string PalletNbr
        {
            get => _palletNbr;
            set
            {
                if (string.Equals(_palletNbr, value, StringComparison.Ordinal))
                {
                    return;
                }

                _palletNbr = value;
                this.OnPropertyChanged(nameof(RefreshCommand));
                this.OnPropertyChanged(nameof(PagePreCommand));
                this.OnPropertyChanged(nameof(PageNexCommand));
                this.OnPropertyChanged(nameof(PalletNbr));
            }
        }

        /// <summary>
        ///总页数
        /// </summary>
        public int TotalPages
        {
            get => _totalPages;
            set
            {
                if (_totalPages == value)
                {
                    return;
                }

                _totalPages = value;
                // Of the commands, only the next-page one reads TotalPages, so only it is
                // re-announced here.
                this.OnPropertyChanged(nameof(PageNexCommand));
                this.OnPropertyChanged(nameof(TotalPages));
            }
        }

        /// <summary>
        ///页索引
        /// </summary>
        public int PageIndex
        {
            get => _pageIndex;
            set
            {
                if (_pageIndex == value)
                {
                    return;
                }

                _pageIndex = value;
                this.OnPropertyChanged(nameof(RefreshCommand));
                this.OnPropertyChanged(nameof(PagePreCommand));
                this.OnPropertyChanged(nameof(PageNexCommand));
                this.OnPropertyChanged(nameof(PageIndex));
            }
        }

        /// <summary>
        ///页大小
        /// </summary>
        public int PageSize
        {
            get => _pageSize;
            set
            {
                if (_pageSize == value)
                {
                    return;
                }

                _pageSize = value;
                this.OnPropertyChanged(nameof(RefreshCommand));
                this.OnPropertyChanged(nameof(PagePreCommand));
                this.OnPropertyChanged(nameof(PageNexCommand));
                this.OnPropertyChanged(nameof(PageSize));
            }
        }
        #endregion

        #region 数据存储
        private ObservableCollection<BarcodeRecordModel> _recordModels = new ObservableCollection<BarcodeRecordModel>();
        private ProjectConfig _project;
        private string _barcode;
        private string _palletNbr;
        private int _totalPages;
        /// <summary>
        /// Pages count from 1, and RefreshRecords skips (pageIndex - 1) * PageSize rows; page 3 at
        /// 20 rows per page skips 40.
        /// </summary>
        private int _pageIndex = 1;
        private int _pageSize = 20;
        #endregion
        /// <summary>
        /// Barcode and PalletNbr start as null, so the first load is page 1 of all records with no
        /// filter.
        /// </summary>
        public MesBarcodeRecordViewModel()
        {
            UpdateProject();
            RefreshRecords(PageIndex);
        }


        #region Commands
        /// <summary>
        ///   刷新命令
        /// </summary>
        public ICommand RefreshCommand
        {
            get
            {
                return new DelegateCommand<TextBox>(txt =>
                {
                    // A non-blank barcode filter jumps back to page 1 because the filtered result
                    // may have fewer pages. A blank one, or a pallet filter alone, reloads the
                    // current page.
                    if (!string.IsNullOrWhiteSpace(Barcode))
                    {
                        PageIndex = 1;
                    }
                    RefreshRecords(PageIndex);
                });
            }
        }

        /// <summary>
        ///  清空条码
        /// </summary>
        public ICommand ClearBarcodeCommand
        {
            get
            {
                return new DelegateCommand<TextBox>(txt =>
                {
                    // Only the filter text is cleared; the list keeps its rows until a refresh or
                    // paging command runs.
                    Barcode = string.Empty;
                });
            }
        }
        #endregion

        /// <summary>
        /// A null project leaves ProjectData as it was.
        /// </summary>
        public void UpdateProject()
        {
            var project = ProjectInfo.Project;
            if (project == null) return;
            ProjectData = project;
        }


        /// <summary>
        /// Queries one page of records, newest id first. Both filters match substrings and leave
        /// out rows whose field is null or empty. A failure is logged, and the screen keeps its old
        /// rows.
        /// </summary>
        private void RefreshRecords(int pageIndex)
        {
            try
            {
                var records = PrismProvider.DB.Queryable<BarcodeRecord>()
                            .WhereIF(!string.IsNullOrEmpty(Barcode), m => !string.IsNullOrEmpty(m.Barcode) && m.Barcode.Contains(Barcode))
                            .WhereIF(!string.IsNullOrEmpty(PalletNbr), m => !string.IsNullOrEmpty(m.PalletNbr) && m.PalletNbr.Contains(PalletNbr))
                            .OrderByDescending(m => m.Id)
                            .Skip((pageIndex - 1) * PageSize).Take(PageSize).ToList();
                // RecordModels and TotalPages are bound by the view and are changed through the
                // dispatcher; the count query also runs inside this block.
                PrismProvider.Dispatcher.Invoke(() =>
                {
                    RecordModels.Clear();
                    // Row numbers restart at 1 on every page rather than counting across pages.
                    int index = 1;
                    // TotalPages is the ceiling of matching rows over PageSize: 45 rows at 20 per
                    // page give 2.25, rounded up to 3, and no rows give 0.
                    TotalPages = (int)System.Math.Ceiling(PrismProvider.DB.Queryable<BarcodeRecord>()
                            .WhereIF(!string.IsNullOrEmpty(Barcode), m => !string.IsNullOrEmpty(m.Barcode) && m.Barcode.Contains(Barcode))
                           .WhereIF(!string.IsNullOrEmpty(PalletNbr), m => !string.IsNullOrEmpty(m.PalletNbr) && m.PalletNbr.Contains(PalletNbr))
                           .Count() * 1.0 / PageSize);
                    if (records != null && records.Count > 0)
                    {
                        foreach (var record in records)
                        {
                            var model = record.Adapt<BarcodeRecordModel>();
                            model.Index = index++;
                            RecordModels.Add(model);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                LoggerService.LoggerInfo("【条码记录】查询条码记录出错:" + ex.Message, null, nameof(RefreshRecords), "【Barcode record】Query records failed: " + ex.Message);
            }
        }


        /// <summary>
        ///   上一页命令
        /// </summary>
        public ICommand PagePreCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Decrement, then clamp at 1, so pressing previous on page 1 reloads page 1.
                    PageIndex -= 1;
                    PageIndex = PageIndex < 1 ? 1 : PageIndex;
                    RefreshRecords(PageIndex);
                });
            }
        }

        /// <summary>
        ///   下一页命令
        /// </summary>
        public ICommand PageNexCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Increment, clamp to TotalPages, then raise 0 to 1. With 3 pages, next from
                    // page 3 gives 4, which is clamped to 3. With no matching rows TotalPages is
                    // 0, so page 2 becomes 0 and then 1.
                    PageIndex += 1;
                    PageIndex = PageIndex > TotalPages ? TotalPages : PageIndex;
                    PageIndex = PageIndex == 0 ? 1 : PageIndex;
                    RefreshRecords(PageIndex);
                });
            }
        }
    }
}
