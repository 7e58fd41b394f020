/*
 * Backs the function toolbar, where each command either opens a dialog or publishes an event
 * through the shared event aggregator. A scanner flag arrives by event and decides whether the
 * scan button shows. The work flag and its glyph flip together after a confirmed start or stop.
 * Manual grading asks for the project password, then for a message whose first run of digits
 * becomes the grade sent to the sorting flow. The two scan commands each publish a process context
 * that names the next process step, and the trigger command is guarded by a shared flag.
 */
using Prirelin.Net.Entities.Projects;
using Prirelin.Net.Repositories;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cores;
using Cores.Dialogs;
using Cores.Enums;
using Cores.Ioc;
using Cores.Languages;
using Prism.Commands;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Services.Dialogs;
using System;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Application.Main.ViewModels
{
    public class FunctionViewModel : ObservableObject
    {
        /// <summary>
        /// 扫描机的显示，原先预留，后续接玻璃阀，
        /// 程序配有扫描机后就设置true显示 扫描按钮
        /// </summary>
        private bool _showScannFunction = true;
        /// <summary>
        /// 扫描机的显示，原先预留，后续接玻璃阀，
        /// 程序配有扫描机后就设置true显示 扫描按钮
        /// </summary>
        public bool ShowScannFunction
        {
            get => _showScannFunction;
            set
            {
                // Returning early on an equal value means a republished scanner setting raises no
                // change notification.
                if (_showScannFunction == value) return;
                _showScannFunction = value;
                OnPropertyChanged(nameof(ShowScannFunction));
            }
        }

        public FunctionViewModel()
        {
            // MainFunctionViewModel publishes this value from the current project's
            // ScannerEnabled, both in UpdateProject and when its view loads.
            PrismProvider.EventAggregator.GetEvent<Application.Share.Events.ScannFuncEvent>().Subscribe(res =>
            {
                ShowScannFunction = res;
            });
        }

        /// <summary>
        /// 项目管理
        /// </summary>
        public ICommand ProjectCommand
        {
            // Each read of a command property builds a new DelegateCommand, and none of these
            // commands keeps state between executions.
            get
            {
                return new DelegateCommand(() =>
                {
                    // The callback is empty, so the ProjectView dialog's result is ignored.
                    PrismProvider.DialogService.ShowDialog("ProjectView", null, callback =>
                    {
                    });
                });
            }
        }
        /// <summary>
        /// 数量和虚拟号记录
        /// </summary>
        public ICommand VirIdHistoryCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The menu to open is picked by this literal text rather than by a type, and
                    // the two commands below do the same.
                    PrismProvider.EventAggregator.GetEvent<Application.Share.Events.OpenMenuEvent>().Publish("数量和虚拟号记录");
                });
            }
        }
        /// <summary>
        /// 日志记录
        /// </summary>
        public ICommand LogHistoryCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    PrismProvider.EventAggregator.GetEvent<Application.Share.Events.OpenMenuEvent>().Publish("历史日志");
                });
            }
        }
        /// <summary>
        /// 备份记录
        /// </summary>
        public ICommand RecordHistoryCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    PrismProvider.EventAggregator.GetEvent<Application.Share.Events.OpenMenuEvent>().Publish("工作记录");
                });
            }
        }


        #region 工作控制

        /// <summary>
        /// While true, the confirmation asks about 停止 (stop); otherwise it asks about 启动 (start).
        /// </summary>
        private bool _workControlFlag = true;
        public bool WorkControlFlag
        {
            get => _workControlFlag;
            set
            {
                if (_workControlFlag == value) return;
                _workControlFlag = value;
                // WorkControlCommand is also announced as changed, so bindings fetch a fresh
                // command object after every flip.
                OnPropertyChanged(nameof(WorkControlCommand));
                OnPropertyChanged(nameof(WorkControlFlag));
            }
        }


        /// <summary>
        /// This glyph code goes with a true flag and the other code with false, matching what
        /// WorkControlCommand sets.
        /// </summary>
        private string _workControlFont = "&#xf04b;";
        public string WorkControlFont
        {
            get => _workControlFont;
            set
            {
                if (string.Equals(_workControlFont, value, StringComparison.Ordinal)) return;
                _workControlFont = value;
                OnPropertyChanged(nameof(WorkControlFont));
            }
        }

        public ICommand WorkControlCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    var confirmText = PrismProvider.LanguageManager["确认"];
                    string action = WorkControlFlag ? PrismProvider.LanguageManager["停止"] : PrismProvider.LanguageManager["启动"];
                    var tipTitle = PrismProvider.LanguageManager["触发提醒"];

                    var result = MessageBox.Show($"{confirmText} {action} ?", tipTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    // With YesNo buttons, any answer other than No is Yes, and only that answer
                    // goes on to toggle.
                    if (result == MessageBoxResult.No) return;

                    // The flag flips before the glyph and the event are set, so both read the new
                    // value; for example, true becomes false, the second glyph is set and false is
                    // published.
                    WorkControlFlag = !WorkControlFlag;
                    WorkControlFont = WorkControlFlag ? "&#xf04b;" : "&#xf00d;";
                    PrismProvider.EventAggregator.GetEvent<Share.Events.WorkControlEvent>().Publish(WorkControlFlag);
                });
            }
        }
        #endregion

        #region 手动分档
        public ICommand ManualGradingCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    //窗口验证
                    var inputDialog = new InputDialog(PrismProvider.LanguageManager["请输入项目密码"], "", 30);
                    // A dialog closed without confirmation returns false or null, and both end the
                    // command before any grading.
                    if (inputDialog.ShowDialog() ?? false)
                    {
                        var answer = inputDialog.Answer;
                        // When no project password is stored (null or empty, as UpdateProject
                        // leaves it for a project without ExtraProperty), a built-in default is
                        // compared instead.
                        var projectPassword = string.IsNullOrEmpty(PrismProvider.ProjectPassword)
                            ? "P@ssword"
                            : PrismProvider.ProjectPassword;
                        // The string comparison is ordinal and case-sensitive; on a mismatch a
                        // popup is shown and the command stops.
                        if (answer != projectPassword)
                        {
                            PopupBox.Show(PrismProvider.LanguageManager["密码错误"], null, 1);
                            return;
                        }
                    }
                    else
                    {
                        return;
                    }

                    //窗口显示
                    var parameters = new DialogParameters();
                    parameters.Add("title", PrismProvider.LanguageManager["手动分档消息"]);
                    PrismProvider.DialogService.ShowDialog("InputMessageView", parameters, callback =>
                    {
                        // Cancel, or any result other than OK, drops the input.
                        if (callback.Result != ButtonResult.OK) return;

                        // Only the first run of digits counts: for "grade 12, not 3" the grade is
                        // 12.
                        var matches = Regex.Matches(callback.Parameters.GetValue<string>("InputTxt"), @"\d+");
                        // Text without any digits yields no matches, so the reminder popup is
                        // shown instead.
                        if (matches == null || matches.Count == 0)
                        {
                            PopupBox.Show(PrismProvider.LanguageManager["手动分档提醒"], null, 1);
                            return;
                        }

                        var grade = matches[0].Value;
                        Share.Loggers.LoggerService.LoggerInfo($"【{PrismProvider.LanguageManager["触发流程"]}】{PrismProvider.LanguageManager["手动分档"]}【{grade} {PrismProvider.LanguageManager["档"]}】{PrismProvider.LanguageManager["开始"]}");

                        //发布手动分档事件，发放载具，进入分拣流程
                        PrismProvider.EventAggregator.GetEvent<Share.Events.ManulGradingEvent>().Publish(int.Parse(grade));
                    });
                });
            }
        }
        #endregion


        #region 手动扫码
        public ICommand ScannManulCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Publishes straight to the PlateFinished step with a fresh context and no
                    // guard, so every click publishes.
                    Share.Loggers.LoggerService.LoggerInfo("【" + PrismProvider.LanguageManager["测试扫码"] + "】" + PrismProvider.LanguageManager["手动触发成功"]);
                    var context = new Share.Models.ProcessContext();
                    context.SetNextProcess(Share.Types.ProcessEventType.PlateFinished);
                    PrismProvider.EventAggregator.GetEvent<Share.Events.ProcessEvent>().Publish(context);
                });
            }
        }
        #endregion
        public ICommand ScannTriggerCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // The shared flag allows one manual trigger at a time; a click while it is set
                    // only logs the failure.
                    if (PrismProvider.ManulTriggerFlow)
                    {
                        Share.Loggers.LoggerService.LoggerInfo($"【{PrismProvider.LanguageManager["触发流程"]}】{PrismProvider.LanguageManager["手动触发流程失败"]}。。。");
                        return;
                    }
                    Share.Loggers.LoggerService.LoggerInfo("【" + PrismProvider.LanguageManager["触发流程"] + "】" + PrismProvider.LanguageManager["成功手动触发流程"]);
                    // The flag is set before publishing, so a second click that arrives before it
                    // is cleared is refused.
                    PrismProvider.ManulTriggerFlow = true;
                    var context = new Share.Models.ProcessContext();
                    // The manual trigger step the flow line's poll loop takes (it clears ManulTriggerFlow then).
                    context.SetNextProcess(Share.Types.ProcessEventType.ManualTriggerProcess);
                    PrismProvider.EventAggregator.GetEvent<Share.Events.ProcessEvent>().Publish(context);
                });
            }
        }

    }
}
