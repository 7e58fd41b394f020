/*
 * Dialog view model for the system configuration record. It loads that row, or creates one, on
 * construction, edits a mapped copy, writes it back on confirm and then closes. It can also
 * broadcast a log clear request for a chosen cut-off date. Database access and the event
 * aggregator both come from the static PrismProvider.
 */
using Application.Config.Models;
using Application.Share.Attributes;
using Application.Share.Events;
using Prirelin.Net.Entities.Systems;
using Cores.Ioc;
using Mapster;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Windows;
using System.Windows.Input;

namespace Application.Config.ViewModels;
[MenuItem(Header = "系统配置", Title = "系统功能", IconCode = "\uE8A7", TargetView = "Application.Config.Views.ConfigView")]
public class ConfigViewModel : DialogViewModelBase
{
    private SystemConfigModel data = new SystemConfigModel();

    public SystemConfigModel Data
    {
        get { return data; }
        set
        {
            if (Equals(data, value))
            { return; }

            data = value;
            // Commands here are expression-bodied and build a new DelegateCommand on every read,
            // so raising change for ConfirmCommand makes bindings fetch a fresh instance.
            OnPropertyChanged(nameof(ConfirmCommand));
            OnPropertyChanged(nameof(Data));
        }
    }

    private Visibility clearVisible;

    public Visibility ClearVisible
    {
        get { return clearVisible; }
        set
        {
            if (clearVisible == value)
            { return; }

            clearVisible = value;
            OnPropertyChanged(nameof(ClearVisible));
        }
    }
    private DateTime clearDays = DateTime.Now;

    public DateTime ClearDays
    {
        get { return clearDays; }
        set
        {
            if (DateTime.Equals(clearDays, value))
            { return; }

            clearDays = value;
            OnPropertyChanged(nameof(ClearDaysCommand));
            OnPropertyChanged(nameof(ClearDataBaseCommand));
            OnPropertyChanged(nameof(ClearDays));

        }
    }

    public ConfigViewModel()
    {
        // Takes the first row with a positive Id; the null check below treats an empty result as
        // having no configuration yet.
        var config = PrismProvider.DB.Queryable<SystemConfig>().Where(m => m.Id > 0).First();
        if (config == null)
        {
            config = new SystemConfig();
            // A newly created record starts with seven in LogKeepDays.
            config.LogKeepDays = 7;
            // If the insert reports no affected rows, the constructor returns early and leaves
            // Data as the empty model from its field initializer.
            if (PrismProvider.DB.Insertable(config).ExecuteCommand() == 0)
            {
                MessageBox.Show("添加配置到数据库失败", "配置信息");
                return;
            }
        }
        Data = config.Adapt<SystemConfigModel>();
    }

    public ICommand ConfirmCommand => new DelegateCommand(() =>
    {
        // Writes a fresh entity mapped from the edited model; zero affected rows shows the message
        // and keeps the dialog open.
        if (PrismProvider.DB.Updateable(Data.Adapt<SystemConfig>()).ExecuteCommand() == 0)
        {
            MessageBox.Show("添加配置到数据库失败", "配置信息");
            return;
        }
        MessageBox.Show("更新配置到数据库成功", "配置信息");
        CloseDialog(ButtonResult.OK, null);
    });

    public ICommand CancelCommand => new DelegateCommand(() =>
    {
        CloseDialog(ButtonResult.Cancel);
    });

    public ICommand ClearDaysCommand => new DelegateCommand(() =>
    {
        if (MessageBox.Show($"是否确认清理{ClearDays}之前的所有日志? 每次只能手动清空一次！", "清理确认", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
        {
            return;
        }
        // Runs only after the user answers Yes: it hides whatever is bound to ClearVisible and
        // sends the cut-off date through LogClearEvent for its subscribers.
        ClearVisible = Visibility.Hidden;
        PrismProvider.EventAggregator.GetEvent<LogClearEvent>().Publish(ClearDays);
    });

    public ICommand ClearDataBaseCommand => new DelegateCommand(() =>
    {
        if (MessageBox.Show($"是否确认清理{ClearDays}之前的所有日志? 每次只能手动清空一次！", "清理确认", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
        {
            return;
        }
        ClearVisible = Visibility.Hidden;
        PrismProvider.EventAggregator.GetEvent<LogClearEvent>().Publish(ClearDays);
    });
}
