/*
 * Drives a dialog that lists project configurations from the database and lets the user add, edit,
 * delete, enable or disable them. FreshDatas is the single reload path. It runs when the dialog
 * opens, on refresh, and after every add dialog, confirmed edit, delete and toggle. Each reload
 * rebuilds every row model from a fresh query and attaches new per-row commands. Those commands
 * check the row password first, and the edit and toggle paths tell the rest of the application
 * about changes through ProjectInfo.OnUpdateProject and UpdateProjectEvent.
 */
using Application.Config.Models;
using Application.Share.Events;
using Application.Share.Prisms;
using Prirelin.Net.Entities.Projects;
using Cores;
using Cores.Dialogs;
using Cores.Enums;
using Cores.Ioc;
using Loggers;
using Mapster;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using UIs.Helpers;

namespace Application.Config.ViewModels;

public class ProjectViewModel : DialogViewModelBase
{
    /// <summary>
    /// Starts as an empty collection, so FreshDatas can call Clear and Add without a null check.
    /// </summary>
    private ObservableCollection<ProjectConfigModel> dataModels = [];

    public ObservableCollection<ProjectConfigModel> DataModels
    {
        get => dataModels;
        set
        {
            if (Equals(dataModels, value)) return;
            dataModels = value;
            // Each command getter builds a new DelegateCommand, so raising these names makes
            // bindings fetch fresh command objects along with the new collection.
            OnPropertyChanged(nameof(AddCommand));
            OnPropertyChanged(nameof(RefreshCommand));
            OnPropertyChanged(nameof(DataModels));
        }
    }

    /// <summary>
    /// Expression-bodied, so every read of AddCommand returns a new command instance.
    /// </summary>
    public ICommand AddCommand => new DelegateCommand(() =>
    {
        AddHandle();
    });

    //刷新项目列表
    public ICommand RefreshCommand => new DelegateCommand(() =>
    {
        //刷新项目信息
        // Success is shown only when the list was read; a failed query shows its own message.
        if (FreshDatas())
            PopupBox.Show(PrismProvider.LanguageManager["刷新项目信息成功"], null);

    });

    public override string Title => PrismProvider.LanguageManager[@"项目列表"];

    public override void OnDialogOpened(IDialogParameters parameters)
    {
        // The result is ignored here because a failed query has already shown its own message box.
        FreshDatas();
    }

    private void AddHandle()
    {
        var param = new DialogParameters()
        {
            { "title", $"{PrismProvider.LanguageManager["添加项目"]}({PrismProvider.LanguageManager["红字栏目必填"]})" },
            { "type", OperationType.Add },
        };
        // The callback reloads whatever button closed the dialog, so a cancelled add still
        // refreshes the list.
        PrismProvider.DialogService.ShowDialog("ProjectConfigView", param, (res) =>
        {
            FreshDatas();
        });
    }

    //刷新项目列表
    private bool FreshDatas()
    {
        try
        {
            // The filters inside the two tray includes keep only trays with DeviceIndex 2 for
            // Grading2Trays and DeviceIndex 1 for GradingTrays. Positions and ingredients are
            // loaded unfiltered.
            var datas = PrismProvider.DB.Queryable<ProjectConfig>()
                .Includes(m => m.FlowLinePositions)
                .Includes(k => k.Ingredients)
                .Includes(x => x.Grading2Trays.Where(h => h.DeviceIndex == 2).ToList())
            .Includes(y => y.GradingTrays.Where(n => n.DeviceIndex == 1).ToList())
            .ToList();
            // Returning before Clear leaves the previous rows visible.
            if (datas == null) return false;
            // If an exception is thrown later in the loop, the list keeps only the rows added
            // before it, and the catch returns false.
            DataModels.Clear();
            int index = 1;
            foreach (var entity in datas)
            {
                // Child lists are sorted before mapping, so the model receives them in Index
                // order. For example, positions with Index 3, 1, 2 arrive as 1, 2, 3.
                entity.FlowLinePositions = entity.FlowLinePositions.OrderBy(x => x.Index).ToList();
                entity.GradingTrays = entity.GradingTrays.OrderBy(x => x.Index).ToList();
                entity.Grading2Trays = entity.Grading2Trays.OrderBy(x => x.Index).ToList();
                var model = entity.Adapt<ProjectConfigModel>();
                // The display number is 1-based in query order and separate from the database Id.
                // Three projects get 1, 2 and 3 whatever their Ids are.
                model.Index = index++;
                // m is the row object passed in by the binding. After the confirmed edit, its
                // IsEnabled decides whether the change is announced, even though FreshDatas has
                // already replaced the row in the list.
                model.EditCommand = new DelegateCommand<ProjectConfigModel>(m =>
                {
                    if (!ValidatePwdHelper.Validate(m.GetPassword()))
                        return;
                    var param = new DialogParameters()
                    {
                        { "title", $"{PrismProvider.LanguageManager["修改项目"]} ({PrismProvider.LanguageManager["红字栏目必填"]})" },
                        { "type", OperationType.Edit },
                        { "model",m }
                    };
                    PrismProvider.DialogService.ShowDialog("ProjectConfigView", param, (res) =>
                    {
                        if (res.Result == ButtonResult.OK)
                        {
                            FreshDatas();
                            if (!m.IsEnabled)
                                return;
                            ProjectInfo.OnUpdateProject();
                            //发布项目更新事件
                            PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Publish();
                        }
                    });
                });
                // The success or failure text depends on the affected-row count. The list reloads
                // in either case.
                model.DelCommand = new DelegateCommand<ProjectConfigModel>(m =>
                {
                    if (!ValidatePwdHelper.Validate(m.GetPassword()))
                        return;
                    if (MessageBox.Show($"{PrismProvider.LanguageManager["是否"]}{PrismProvider.LanguageManager["删除项目"]}{m.ProjectName}? ", "删除项目", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
                        return;
                    // The delete is filtered on the row's Id, so a row whose Id is already gone
                    // yields 0 and shows the failure text.
                    var result = PrismProvider.DB.Deleteable<ProjectConfig>().Where(n => n.Id == m.Id).ExecuteCommand();
                    PopupBox.Show($"{PrismProvider.LanguageManager["删除项目"]}【{m.ProjectName} 】{(result > 0 ? PrismProvider.LanguageManager["成功"] : PrismProvider.LanguageManager["失败"])}");
                    FreshDatas();
                });
                //设置
                model.IsEnabledCommand = new DelegateCommand<ProjectConfigModel>(m =>
                {
                    if (!ValidatePwdHelper.Validate(m.GetPassword()))
                        return;
                    if (MessageBox.Show($"{PrismProvider.LanguageManager["是否"]}{(m.IsEnabled ? PrismProvider.LanguageManager["停用"] : PrismProvider.LanguageManager["启用"])}{PrismProvider.LanguageManager["项目"]}{m.ProjectName}? \r\n{PrismProvider.LanguageManager["项目操作提醒"]}。", PrismProvider.LanguageManager["项目提醒"], MessageBoxButton.OKCancel, MessageBoxImage.Information) == MessageBoxResult.Cancel)
                        return;
                    if (m.IsEnabled)
                    {
                        //停用当前项目
                        var result = PrismProvider.DB.Updateable<ProjectConfig>()
                            .SetColumns(it => new ProjectConfig() { IsEnabled = false }).Where(it => it.Id == entity.Id)
                            .ExecuteCommand();

                        PopupBox.Show($"{PrismProvider.LanguageManager["停止项目"]}{m.ProjectName} {(result > 0 ? PrismProvider.LanguageManager["成功"] : PrismProvider.LanguageManager["失败"])}");
                    }
                    else
                    {
                        //更新所有项目为不启用
                        PrismProvider.DB.Updateable<ProjectConfig>()
                            .SetColumns(it => new ProjectConfig() { IsEnabled = false }).Where(it => it.Id > 0)
                            .ExecuteCommand();
                        entity.IsEnabled = true;
                        // The popup reports only this second update's row count, not the result of
                        // the disable-all step.
                        var result = PrismProvider.DB.Updateable<ProjectConfig>()
                            .SetColumns(it => new ProjectConfig() { IsEnabled = true }).Where(it => it.Id == entity.Id)
                            .ExecuteCommand();
                        PopupBox.Show($"{PrismProvider.LanguageManager["启用项目"]}{m.ProjectName} {(result > 0 ? PrismProvider.LanguageManager["成功"] : PrismProvider.LanguageManager["失败"])}");
                    }
                    // The reload and both notifications run after either branch, even when the
                    // update reported failure.
                    FreshDatas();
                    ProjectInfo.OnUpdateProject();
                    //发布项目更新事件
                    PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Publish();
                });
                DataModels.Add(model);
            }
            return true;
        }
        catch (System.Exception ex)
        {
            // Returning false after the message lets RefreshCommand skip its success popup. The
            // error is also logged under the method's name.
            MessageBox.Show($"{PrismProvider.LanguageManager["查询所有项目失败"]}:{ex.Message}");
            ex.LogError(nameof(FreshDatas));
            return false;
        }
    }

    //编辑项目
    private void Edit(ProjectConfigModel m)
    {
        // Follows the same password, dialog and notify sequence as each row's EditCommand.
        if (!ValidatePwdHelper.Validate(m.GetPassword()))
            return;
        var param = new DialogParameters()
        {
            { "title", $"{PrismProvider.LanguageManager["修改项目"]} ({PrismProvider.LanguageManager["红字栏目必填"]})" },
            { "type", OperationType.Edit },
            { "model",m }
        };
        PrismProvider.DialogService.ShowDialog("ProjectConfigView", param, (res) =>
        {
            // Only an OK result reloads and possibly notifies. Cancelling leaves the list
            // untouched.
            if (res.Result == ButtonResult.OK)
            {
                FreshDatas();
                if (!m.IsEnabled)
                    return;
                ProjectInfo.OnUpdateProject();
                //发布项目更新事件
                PrismProvider.EventAggregator.GetEvent<UpdateProjectEvent>().Publish();
            }
        });
    }

    //删除项目
    private void Del(ProjectConfigModel m)
    {
        if (!ValidatePwdHelper.Validate(m.GetPassword()))
            return;
        if (MessageBox.Show($"{PrismProvider.LanguageManager["是否"]}{PrismProvider.LanguageManager["删除项目"]}{m.ProjectName}? ", "删除项目", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.No)
            return;
        // Same delete-by-Id flow as each row's DelCommand. The reload runs whatever the result is.
        var result = PrismProvider.DB.Deleteable<ProjectConfig>().Where(n => n.Id == m.Id).ExecuteCommand();
        PopupBox.Show($"{PrismProvider.LanguageManager["删除项目"]}【{m.ProjectName} 】{(result > 0 ? PrismProvider.LanguageManager["成功"] : PrismProvider.LanguageManager["失败"])}");
        FreshDatas();
    }
}
