/*
 * Dialog view model that adds, copies or edits one flow line position. OnDialogOpened reads the
 * operation type and seed values from the dialog parameters, and the form then edits Data.
 * ConfirmCommand writes Data to the database and closes with the saved model. The chosen operation
 * is kept in a field between those two steps, and the device name list is filled once from
 * VirRecordNames at construction.
 */
using Application.Config.Models;
using Application.Share.Prisms;
using Prirelin.Net.Entities.Projects;
using Cores.Enums;
using Cores.Ioc;
using Mapster;
using Prism.Commands;
using Prism.Services.Dialogs;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
namespace Application.Config.ViewModels;
public class FlowLineInfoViewModel : DialogViewModelBase
{
    private FlowLinePositionModel data = new FlowLinePositionModel();

    public FlowLinePositionModel Data
    {
        get { return data; }
        set
        {
            if (Equals(data, value))
            { return; }

            data = value;
            OnPropertyChanged(nameof(ConfirmCommand));
            OnPropertyChanged(nameof(Data));
        }
    }
    /// <summary>
    /// Starts as Add and is overwritten from the "type" parameter; any value other than Edit or
    /// Copy takes the Add path in both methods.
    /// </summary>
    private OperationType _operationType = OperationType.Add;

    public ObservableCollection<string> DeviceInfos
    {
        get { return deviceInfos; }
        set
        {
            if (Equals(deviceInfos, value))
            { return; }

            deviceInfos = value;
            OnPropertyChanged(nameof(DeviceInfos));
        }
    }
    private ObservableCollection<string> deviceInfos = new ObservableCollection<string>();

    public FlowLineInfoViewModel()
    {
        DeviceInfos.AddRange(VirRecordNames.Names);
    }

    public void DeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }

    public override void OnDialogOpened(IDialogParameters parameters)
    {
        base.OnDialogOpened(parameters);
        this._operationType = parameters.GetValue<OperationType>("type");

        if (this._operationType == OperationType.Edit)
        {
            // Adapt to the same type yields a separate copy, so edits made here do not touch the
            // caller's object.
            Data = parameters.GetValue<FlowLinePositionModel>("data").Adapt<FlowLinePositionModel>();
        }
        else if (this._operationType == OperationType.Copy)
        {
            Data = parameters.GetValue<FlowLinePositionModel>("data").Adapt<FlowLinePositionModel>();
            // A copy keeps the source's fields but takes the index and parent project config id
            // supplied by the caller.
            Data.Index = parameters.GetValue<int>("index");
            Data.ProjectConfigId = parameters.GetValue<long>("id");
        }
        else
        {
            Data.Index = parameters.GetValue<int>("index");
            Data.ProjectConfigId = parameters.GetValue<long>("id");
        }
    }

    public ICommand ConfirmCommand => new DelegateCommand(() =>
    {
        var entity = Data.Adapt<FlowLinePosition>();
        bool isOkay = false;
        DialogParameters p = new DialogParameters();
        switch (_operationType)
        {
            //添加
            case OperationType.Add:
                // Names must be unique within one project config; a match aborts the command and
                // leaves the dialog open.
                if (PrismProvider.DB.Queryable<FlowLinePosition>()
                    .First(m => m.Name.Equals(entity.Name) && m.ProjectConfigId == Data.ProjectConfigId) != null)
                {
                    Cores.Dialogs.PopupBox.Show($"【添加】已存在名称为{entity.Name}配置项目，请选择新的名称");
                    return;
                }
                var dataAdd = PrismProvider.DB.Insertable(entity).ExecuteReturnEntity();
                isOkay = dataAdd != null;
                // On success, Data becomes the inserted row returned by the database; on a null
                // result, the edited model stays.
                Data = dataAdd?.Adapt<FlowLinePositionModel>() ?? Data;
                Cores.Dialogs.PopupBox.Show($"【添加】数据结果:" + (isOkay ? "成功" : "失败"));
                break;
            //复制
            case OperationType.Copy:
                if (PrismProvider.DB.Queryable<FlowLinePosition>()
                .First(m => m.Name.Equals(entity.Name) && m.ProjectConfigId == Data.ProjectConfigId) != null)
                {
                    Cores.Dialogs.PopupBox.Show($"【复制】已存在名称为{entity.Name}配置项目，请选择新的名称");
                    return;
                }
                ///ID重新获取
                entity.Id = 0;
                // Inserted after Id is zeroed, and as with Add, the returned entity replaces Data
                // when it is not null.
                var dataCopy = PrismProvider.DB.Insertable(entity).ExecuteReturnEntity();
                isOkay = dataCopy != null;
                Data = dataCopy?.Adapt<FlowLinePositionModel>() ?? Data;
                Cores.Dialogs.PopupBox.Show($"【复制】数据结果:" + (isOkay ? "成功" : "失败"));
                break;
            //更新
            case OperationType.Edit:
                // Edit succeeds only when at least one row is affected; Data is not reloaded, so
                // the caller receives the model as edited.
                isOkay = PrismProvider.DB.Updateable(entity).ExecuteCommand() > 0;
                Cores.Dialogs.PopupBox.Show("【更新】数据结果:" + (isOkay ? "成功" : "失败"));
                break;
        }

        // Any failure, including a duplicate name, skips closing, so the user can correct the form
        // and confirm again.
        if (isOkay)
        {
            p.Add("model", Data);
            CloseDialog(ButtonResult.OK, p);
        }
    });

    public ICommand CancelCommand => new DelegateCommand(() =>
    {
        CloseDialog(ButtonResult.Cancel);
    });
}
