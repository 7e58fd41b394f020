/*
 * Keeps the shared QueueGradingInfo tray queues in step with grading events. The first
 * GradingEvents, until InitDone, set each tray's capacity. A clear-line request confirmed through
 * ClearLineCommand only raises a flag, and the next GradingEvent applies it by resetting every
 * tray from its reported counts. ProcessEvents for completed uploads that release a module add
 * that module to its tray's queue. About three seconds after construction, the clear-line prompt
 * runs once if the current project has queue grading enabled.
 */
using Application.Share.Events;
using Application.Share.Loggers;
using Application.Share.Models;
using Application.Share.Prisms;
using CommunityToolkit.Mvvm.ComponentModel;
using Cores.Extensions;
using Cores.Ioc;
using Prism.Commands;
using Prism.Events;
using System.Windows;
using System.Windows.Input;

namespace Application.Config.ViewModels;

public class QueueGradingViewModel : ObservableObject
{
    private string title = "队列分档控制";

    public string Title
    {
        get => title;
        set
        {
            if (string.Equals(title, value, StringComparison.Ordinal))
                return;
            title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    private bool _clearLine = false;
    /// <summary>
    /// _firstInit ensures the delayed automatic prompt runs at most once per instance.
    /// </summary>
    private bool _firstInit = false;
    public QueueGradingViewModel()
    {
        //注册抓取分档事件,初始化数据
        PrismProvider.EventAggregator.GetEvent<GradingEvent>().Subscribe(ctx =>
        {
            // Initialization repeats on each GradingEvent until QueueGradingInfo reports InitDone.
            if (!QueueGradingInfo.InitDone)
            {
                var datas = ctx.DeepCopy();
                Dictionary<int, int> keyValuePairs = new Dictionary<int, int>();
                foreach (var tray in datas)
                {
                    // Dictionary.Add throws on a repeated key, so two trays with the same TrayNo,
                    // for example 3 and 3, make this handler fail.
                    keyValuePairs.Add(tray.TrayNo, tray.MaxCount);
                }
                QueueGradingInfo.InitInfos(keyValuePairs);
            }
            // The flag is consumed by exactly one GradingEvent and reset before the trays are
            // cleared, so a later event does not clear them again.
            if (!_clearLine)
                return;
            _clearLine = false;
            var trays = ctx.DeepCopy();
            //全部请空，只要选择清线，空盘。待放，产能，都清除
            foreach (var tray in trays)
            {
                QueueGradingInfo.ClearLineTrayInfo(tray.TrayNo, tray.ActCount, tray.MaxCount);
            }
            LoggerService.LoggerInfo("【队列清线】清线后的数据:" + QueueGradingInfo.GetTrayInfos().ToJson());
        });
        //放行到档位的组件计入该档位的队列
        PrismProvider.EventAggregator.GetEvent<ProcessEvent>().Subscribe(ctx => QueueGradingInfo.AddModule(ctx.TrayNo),
            arg => arg.CurrentEvent == Share.Types.ProcessEventType.UploadCompleteProcess && arg.ReleaseModule);
        // The check runs off the UI thread after the delay, so ProjectInfo.Project is read only
        // once the delay has passed.
        Task.Run(() =>
        {
            Task.Delay(3000).Wait();
            var project = ProjectInfo.Project;
            if (project is null)
                return;
            if (!project.QueueGradingEnabled)
                return;
            if (_firstInit)
                return;
            _firstInit = true;
            // Only the prompt runs here. The trays change later, when a GradingEvent arrives after
            // a Yes.
            this.ClearLineCommand.Execute(null);
        });
    }

    /// <summary>
    /// Each read returns a new command, and Yes only sets _clearLine for the next GradingEvent to
    /// act on.
    /// </summary>
    public ICommand ClearLineCommand => new DelegateCommand(() =>
    {
        // True is published before the prompt and false after either answer; only a Yes marks the
        // clear.
        PrismProvider.EventAggregator.GetEvent<ClearLineEvent>().Publish(true);
        if (MessageBox.Show("是否执行一次清线操作? 请在所有组件流入分档机后，再点击确认按钮", "清线操作提醒", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No, MessageBoxOptions.DefaultDesktopOnly) == MessageBoxResult.No)
        {
            PrismProvider.EventAggregator.GetEvent<ClearLineEvent>().Publish(false);
            return;
        }
        PrismProvider.EventAggregator.GetEvent<ClearLineEvent>().Publish(false);
        _clearLine = true;
    });
}
