/*
 * Drives the dialog that adds, copies or edits one grading tray record. OnDialogOpened reads the
 * dialog parameters to set the operation type, the device type and a run of device numbers. For
 * edit or copy it fills Data with a Mapster clone of the passed model. ConfirmCommand maps Data to
 * a GradingTray entity and inserts or updates it through PrismProvider.DB, as picked by the
 * operation stored at open, then reports the result in a popup. The dialog closes with the saved
 * model only on success, so OnDialogOpened must run before ConfirmCommand is used.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Input;
using Application.Config.Models;
using Application.Share.Loggers;
using Application.Share.Types;
using Prirelin.Net.Entities.Projects;
using Cores.Dialogs;
using Cores.Enums;
using Cores.Ioc;
using Mapster;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Application.Config.ViewModels;

public class GradingTrayInfoViewModel : DialogViewModelBase
{
    /// <summary>
    /// TopSide holds only until OnDialogOpened overwrites it from the "deviceIndex" parameter.
    /// </summary>
    private GradingDeviceType _deviceType = GradingDeviceType.TopSide;
    public GradingDeviceType deviceType
    {
        get => this._deviceType;
        set
        {
            if (this._deviceType == value)
            {
                return;
            }
            
            this._deviceType = value;
            // Raising a change for ConfirmCommand makes bindings read the property again, and each
            // read builds a new DelegateCommand.
            this.OnPropertyChanged(nameof(ConfirmCommand));
            
            this.OnPropertyChanged(nameof(deviceType));
        }
    }

    /// <summary>
    /// Starts as an empty model so the Add path can set Index and ProjectConfigId on it directly;
    /// Edit and Copy replace it.
    /// </summary>
    private GradingTrayModel? _data = new();

    public GradingTrayModel? Data
    {
        get => this._data;
        set
        {
            if (Equals(this._data, value))
            {
                return;
            }

            this._data = value;
            this.OnPropertyChanged(nameof(ConfirmCommand));
            this.OnPropertyChanged(nameof(IsIgnoreCommand));
            this.OnPropertyChanged(nameof(Data));
        }
    }
    
    /// <summary>
    /// Set from the "type" parameter when the dialog opens, and later decides whether
    /// ConfirmCommand inserts or updates.
    /// </summary>
    private OperationType _operationType = OperationType.Add;

    private ObservableCollection<int> _deviceInfos = new();
    
    public ObservableCollection<int> DeviceInfos
    {
        get => this._deviceInfos;
        set
        {
            if (Equals(this._deviceInfos, value))
            {
                return;
            }

            this._deviceInfos = value;
            this.OnPropertyChanged(nameof(DeviceInfos));
        }
    }
    
    

    public override void OnDialogOpened(IDialogParameters parameters)
    {
        base.OnDialogOpened(parameters);

        this._operationType = parameters.GetValue<OperationType>("type");

        
        // Read as the enum here; ConfirmCommand casts it back to int for entity.DeviceIndex.
        this.deviceType = parameters.GetValue<GradingDeviceType>("deviceIndex");
        
        var count = parameters.GetValue<int>("count");
        var countStart = parameters.GetValue<int>("countStart");
        // Adds countStart up to countStart+count-1, so countStart 1 and count 4 add 1, 2, 3, 4; a
        // count of zero or less adds nothing, and existing items are kept.
        for (var n = countStart; n <  countStart+count; n++)
        {
            this.DeviceInfos.Add(n);
        }
        
        

        if (this._operationType == OperationType.Edit)
        {
            // Adapt builds a new GradingTrayModel, so edits bound to Data do not land on the
            // object the caller passed in.
            this.Data = parameters.GetValue<GradingTrayModel>("data").Adapt<GradingTrayModel>();
        }
        else if (this._operationType == OperationType.Copy)
        {
            this.Data = parameters.GetValue<GradingTrayModel>("data").Adapt<GradingTrayModel>();
            // With Id set to 0 the later insert makes a new row, and Index and ProjectConfigId
            // come from the caller rather than the source record.
            this.Data.Id = 0L;
            this.Data.Index = parameters.GetValue<int>("index");
            this.Data.ProjectConfigId = parameters.GetValue<long>("id");
        }
        else
        {
            // Add keeps the empty model from the field and fills in only its position and owning
            // config id.
            this.Data.Index = parameters.GetValue<int>("index");
            this.Data.ProjectConfigId = parameters.GetValue<long>("id");
        }
    }

    public void DeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }

    public ICommand ConfirmCommand => new DelegateCommand(() =>
    {
        try
        {
            // deviceType lives outside Data, so it is stamped onto the mapped entity separately.
            var entity = Data.Adapt<Prirelin.Net.Entities.Projects.GradingTray>();
            entity.DeviceIndex =(int) deviceType;
            // When IsIgnore is false, the angle, flip and rotate flags are forced off in the saved
            // entity, whatever the model held.
            if (!entity.IsIgnore)
            {
                entity.IsAngle = false;
                entity.IsFlip = false;
                entity.IsRotate = false;
            }

            var isSucess = false;
            var par = new DialogParameters();
            switch (this._operationType)
            {
                case OperationType.Add:
                    // A null result counts as failure: the popup reports it and the return leaves
                    // the dialog open.
                    var newData = PrismProvider.DB.Insertable(entity).ExecuteReturnEntity();
                    if (newData == null)
                    {
                        isSucess = false;
                        PopupBox.Show($"【添加】数据结果:{(isSucess ? "成功" : "失败")}");
                        return;
                    }

                    isSucess = true;
                    // Data is swapped for the stored record so the model handed back carries
                    // values set by the database.
                    Data = newData.Adapt<GradingTrayModel>();

                    PopupBox.Show($"【添加】数据结果:{(isSucess ? "成功" : "失败")}");
                    break;

                case OperationType.Copy:
                    // entity.Id is cleared again here, independently of the reset made when the
                    // dialog opened.
                    entity.Id = 0;
                    var copyData = PrismProvider.DB.Insertable(entity).ExecuteReturnEntity();
                    if (copyData == null)
                    {
                        isSucess = false;
                        PopupBox.Show($"【复制】数据结果:{(isSucess ? "成功" : "失败")}");
                        return;
                    }

                    isSucess = true;
                    Data = copyData.Adapt<GradingTrayModel>();
                    PopupBox.Show($"【复制】数据结果:{(isSucess ? "成功" : "失败")}");
                    break;
                case OperationType.Edit:
                    // Counts as success only if the update touched at least one row.
                    isSucess = PrismProvider.DB.Updateable(entity).ExecuteCommand() > 0;
                    PopupBox.Show($"【更新】数据结果:{(isSucess ? "成功" : "失败")}");
                    break;
            }

            // Only a success closes the dialog with OK; on failure it stays open so the user can
            // try again.
            if (isSucess)
            {
                par.Add("model", Data);
                this.CloseDialog(ButtonResult.OK,par);
            }
        }
        catch (Exception e)
        {
            // Any error from mapping or the database is shown and logged, with message and stack
            // trace as separate entries, and the dialog stays open.
            PopupBox.Show($"【分档操作】出错:{e.Message}");
            LoggerService.LoggerInfo($"【分档操作】出错:{e.Message}");
            LoggerService.LoggerInfo($"【分档操作】出错Stack:{e.StackTrace}");
        }
    });

    public ICommand IsIgnoreCommand => new DelegateCommand(() =>
    {
        // Applies the same rule as ConfirmCommand to the bound model, so the flags clear as soon
        // as IsIgnore is off.
        if (!this.Data.IsIgnore)
        {
            this.Data.IsAngle = false;
            this.Data.IsFlip = false;
            this.Data.IsRotate = false;

        }
    });

    public ICommand CancelCommand => new DelegateCommand(() =>
    {
        // Data is reset before the dialog closes with Cancel and no parameters.
        this.Data = new GradingTrayModel();
        this.CloseDialog(ButtonResult.Cancel, null);
    });
}
