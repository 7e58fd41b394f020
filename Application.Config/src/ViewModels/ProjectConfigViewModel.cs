/*
 * Backs a dialog that creates, edits, imports and exports one project configuration held in Data.
 * The configuration includes its flow-line nodes, two grading tray lists and per-layer ingredient
 * settings. OnDialogOpened loads Data for an update, sorts each row list and wires the row
 * commands, rebuilds Layers from the stored ingredients, fills device-type and model lists by
 * reflection over PrismProvider.Assemblies, and reads the password out of ExtraProperty. Add, copy
 * and delete commands change a list through a child dialog or PrismProvider.DB, then re-sort it
 * and save the project; edit commands only change the list. UpdateProject copies Layers back into
 * Data.Ingredients before mapping Data to a ProjectConfig entity and saving it, so Layers and Data
 * must be kept in step.
 */
using Application.Config.Models;
using Application.Share.Types;
using WellaVia.Utilities.Attributes;
using WellaVia.Utilities.ComTypes;
using Prirelin.Net.Configs;
using Prirelin.Net.Entities.Enums;
using Prirelin.Net.Entities.Ingredients;
using Prirelin.Net.Entities.Projects;
using Cores.Dialogs;
using Cores;
using Cores.Enums;
using Cores.Helpers;
using Cores.Ioc;
using Loggers;
using Mapster;
using Prism.Commands;
using Prism.Services.Dialogs;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Intrinsics.X86;
using System.Windows;
using System.Windows.Input;

namespace Application.Config.ViewModels
{
    public class ProjectConfigViewModel : DialogViewModelBase
    {
        /// <summary>
        /// Holds the password read from Data.ExtraProperty when the dialog opens; UpdateProject
        /// writes it back into the saved entity with a "p:" prefix.
        /// </summary>
        private string _password;

        /// <summary>
        /// 登录密钥
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                // Ordinal comparison means only an exactly equal string skips the notifications; a
                // change in letter case still counts as a change.
                if (String.Equals(_password, value, StringComparison.Ordinal))
                {
                    return;
                }
                _password = value;
                // Every command property builds a new DelegateCommand on each read, so raising
                // change notifications for them makes bound controls fetch fresh command
                // instances.
                OnPropertyChanged(nameof(FlowLineCommand));
                OnPropertyChanged(nameof(FlowLineCopyCommand));
                OnPropertyChanged(nameof(FlowLineUpdateCommand));
                OnPropertyChanged(nameof(FlowLineDeleteCommand));
                OnPropertyChanged(nameof(GradingCommand));
                OnPropertyChanged(nameof(Grading2Command));
                OnPropertyChanged(nameof(GradingCopyCommand));
                OnPropertyChanged(nameof(GradingUpdateCommand));
                OnPropertyChanged(nameof(Grading2CopyCommand));
                OnPropertyChanged(nameof(Grading2UpdateCommand));
                OnPropertyChanged(nameof(GradingDeleteCommand));
                OnPropertyChanged(nameof(Grading2DeleteCommand));
                OnPropertyChanged(nameof(ConfirmCommand));
                OnPropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// Model names for the chosen flow-line device type; UpdateFlowLineDevices clears and
        /// refills this same instance, so the setter only matters when a whole new collection is
        /// assigned.
        /// </summary>
        ObservableCollection<string> _flowLineDeviceCatelogInfos = new ObservableCollection<string>();

        /// <summary>
        /// 流水线设备型号信息
        /// </summary>
        public ObservableCollection<string> FlowLineDeviceCatelogInfos
        {
            get => _flowLineDeviceCatelogInfos;
            set
            {
                if (Equals(_flowLineDeviceCatelogInfos, value))
                {
                    return;
                }
                _flowLineDeviceCatelogInfos = value;
                OnPropertyChanged(nameof(FlowLineDeviceCatelogInfos));
            }
        }

        /// <summary>
        /// Model names for the grading device 1 type, refilled by UpdateGradingDevices.
        /// </summary>
        ObservableCollection<string> _gradingDeviceCatelogInfos = new ObservableCollection<string>();

        /// <summary>
        /// 分档机从设备型号信息
        /// </summary>
        public ObservableCollection<string> GradingDeviceCatelogInfos
        {
            get => _gradingDeviceCatelogInfos;
            set
            {
                if (Equals(_gradingDeviceCatelogInfos, value))
                {
                    return;
                }
                _gradingDeviceCatelogInfos = value;
                OnPropertyChanged(nameof(GradingDeviceCatelogInfos));
            }
        }


        /// <summary>
        /// Model names for the grading device 2 type, refilled by UpdateGradingDevices2.
        /// </summary>
        ObservableCollection<string> _gradingDevice2CatelogInfos = new ObservableCollection<string>();

        /// <summary>
        /// 分档机从设备2型号信息
        /// </summary>
        public ObservableCollection<string> GradingDevice2CatelogInfos
        {
            get => _gradingDevice2CatelogInfos;
            set
            {
                if (Equals(_gradingDevice2CatelogInfos, value))
                {
                    return;
                }
                _gradingDevice2CatelogInfos = value;
                OnPropertyChanged(nameof(GradingDevice2CatelogInfos));
            }
        }

        /// <summary>
        /// One LayerModel per layer: RefreshIngredient builds it from Data.Ingredients,
        /// SetMaxLayersCommand rebuilds it from Data.MaxLayers, and SetIngredient turns it back
        /// into ingredients on every save.
        /// </summary>
        ObservableCollection<LayerModel> _layers = new ObservableCollection<LayerModel>();

        /// <summary>
        /// 位层信息
        /// </summary>
        public ObservableCollection<LayerModel> Layers
        {
            get => _layers;
            set
            {
                if (Equals(_layers, value))
                {
                    return;
                }
                _layers = value;
                // Replacing the collection also re-raises the command properties, so bindings pick
                // up new command instances along with the new list.
                OnPropertyChanged(nameof(FlowLineCommand));
                OnPropertyChanged(nameof(FlowLineCopyCommand));
                OnPropertyChanged(nameof(FlowLineUpdateCommand));
                OnPropertyChanged(nameof(FlowLineDeleteCommand));
                OnPropertyChanged(nameof(GradingCommand));
                OnPropertyChanged(nameof(Grading2Command));
                OnPropertyChanged(nameof(GradingCopyCommand));
                OnPropertyChanged(nameof(GradingUpdateCommand));
                OnPropertyChanged(nameof(Grading2CopyCommand));
                OnPropertyChanged(nameof(Grading2UpdateCommand));
                OnPropertyChanged(nameof(GradingDeleteCommand));
                OnPropertyChanged(nameof(Grading2DeleteCommand));
                OnPropertyChanged(nameof(ConfirmCommand));
                OnPropertyChanged(nameof(SetMaxLayersCommand));
                OnPropertyChanged(nameof(Layers));
            }
        }





        /// <summary>
        /// An Insert dialog keeps this fresh model; Data.Id decides between create and edit mode
        /// through the two visibility flags.
        /// </summary>
        ProjectConfigModel _data = new ProjectConfigModel();

        /// <summary>
        /// Static, so the device-type list is shared by every instance of this view model and
        /// survives between dialog openings; UpdateDeviceInfos fills it only while it is empty.
        /// </summary>
        public static ObservableCollection<string> DeviceInfos { get; set; } = new ObservableCollection<string>();
        /// <summary>
        /// Also static, but GetEndianTypes clears and refills it on each opening.
        /// </summary>
        public static ObservableCollection<string> EndianTypes { get; set; } = new ObservableCollection<string>();

        public ProjectConfigModel Data
        {
            get => _data;
            set
            {
                if (Equals(_data, value))
                {
                    return;
                }
                _data = value;
                // Both visibility flags are computed from Data.Id in their getters, so they have
                // to be re-raised here for the view to switch between create and edit mode.
                OnPropertyChanged(nameof(ShowItemFlag));
                OnPropertyChanged(nameof(ShowCreateButtonFlag));
                OnPropertyChanged(nameof(FlowLineCommand));
                OnPropertyChanged(nameof(FlowLineCopyCommand));
                OnPropertyChanged(nameof(FlowLineUpdateCommand));
                OnPropertyChanged(nameof(FlowLineDeleteCommand));
                OnPropertyChanged(nameof(GradingCommand));
                OnPropertyChanged(nameof(Grading2Command));
                OnPropertyChanged(nameof(GradingCopyCommand));
                OnPropertyChanged(nameof(GradingUpdateCommand));
                OnPropertyChanged(nameof(Grading2CopyCommand));
                OnPropertyChanged(nameof(Grading2UpdateCommand));
                OnPropertyChanged(nameof(GradingDeleteCommand));
                OnPropertyChanged(nameof(Grading2DeleteCommand));
                OnPropertyChanged(nameof(ConfirmCommand));
                OnPropertyChanged(nameof(CreateProjectCommand));
                OnPropertyChanged(nameof(SetMaxLayersCommand));
                OnPropertyChanged(nameof(ExportProjectCommand));
                OnPropertyChanged(nameof(TcpTestCommand));
                OnPropertyChanged(nameof(Data));
            }
        }

        Visibility _showItemFlag = Visibility.Hidden;
        /// <summary>
        /// Detail rows show only for a saved project: Data.Id 7 gives Visible, while Id 0, a
        /// negative Id or a null Data gives Collapsed. The backing field just caches the last
        /// computed value.
        /// </summary>
        public Visibility ShowItemFlag
        {
            get
            {
                _showItemFlag = Data != null && Data.Id > 0 ? Visibility.Visible : Visibility.Collapsed;
                return _showItemFlag;
            }
        }

        Visibility _showCreateButtonFlag = Visibility.Hidden;
        /// <summary>
        /// 是否显示生成项目
        /// </summary>
        public Visibility ShowCreateButtonFlag
        {
            get
            {
                // Visible only when Data is null or Data.Id is 0; with Id 7 this gives Collapsed
                // while ShowItemFlag gives Visible, and a negative Id collapses both.
                _showCreateButtonFlag = Data == null || Data.Id == 0 ? Visibility.Visible : Visibility.Collapsed;
                return _showCreateButtonFlag;
            }
        }

        /// <summary>
        /// Starts as Insert; OnDialogOpened overwrites it from the "type" parameter.
        /// </summary>
        OperationType _operationType = OperationType.Insert;

        /// <summary>
        /// 弹窗打开事件
        /// </summary>
        /// <param name="parameters"></param>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            //1.设置字节顺序
            GetEndianTypes();

            base.OnDialogOpened(parameters);
            // For any type other than Update, Data stays the model this instance already holds.
            _operationType = parameters.GetValue<OperationType>("type");
            if (_operationType == OperationType.Update)
            {
                // Data is assigned before the refresh steps below because every one of them reads
                // Data.
                Data = parameters.GetValue<ProjectConfigModel>("model");
            }


            //2.更新挡位列表信息
            UpdateGrayInfo();

            //3.更新晶元挡位列表信息
            UpdateGray2Info();

            //4.更新流水线节点列表信息
            UpdateFlowLineInfo();

            //5.刷新坐标列表
            RefreshIngredient();

            //6.更新设备类型信息列表
            UpdateDeviceInfos();

            //7.更新流水线的设备型号
            UpdateFlowLineDevices();
            //8.更新分档机从设备型号
            UpdateGradingDevices();
            //9.晶元挡位分档机通讯
            UpdateGradingDevices2();

            if (!string.IsNullOrEmpty(Data.ExtraProperty))
            {
                // ExtraProperty is read as "key:value" and the text after the first colon is used
                // as the password (a value without a colon is the password itself). UpdateProject
                // writes it back as "p:" + Password, so a value saved here round-trips to the
                // same password.
                this.Password = Data.ExtraProperty[(Data.ExtraProperty.IndexOf(':') + 1)..];
            }
            else
            {
                // With no stored value, a fixed default is shown, and the next UpdateProject
                // writes it into ExtraProperty with the "p:" prefix.
                this.Password = "123456";
            }
           
        }

        /// <summary>
        /// Lists the names of EndianType's public static fields in the static EndianTypes
        /// collection. The collection is cleared first so that repeated openings do not add the
        /// names twice.
        /// </summary>
        void GetEndianTypes()
        {
            EndianTypes.Clear();
            var fields = typeof(EndianType).GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (var item in fields)
            {
                EndianTypes.Add(item.Name);
            }
        }

        /// <summary>
        /// Collects DeviceType names from every type marked with DeviceTypeAttribute in
        /// PrismProvider.Assemblies. Because DeviceInfos is static and this returns as soon as it
        /// holds entries, the scan runs once per process. Two marked types with the same DeviceType
        /// add the same name twice.
        /// </summary>
        void UpdateDeviceInfos()
        {
            if (DeviceInfos.Count > 0)
            {
                return;
            }
            DeviceInfos.Clear();

            //1.获取所有的程序集
            var assemblys = PrismProvider.Assemblies;

            //2.获取所有的类型
            List<Type> types = new List<Type>();
            foreach (var assembly in assemblys)
            {
                // GetTypes loads every type of the assembly, and only those carrying
                // DeviceTypeAttribute are kept.
                var tps = assembly.GetTypes().Where(p => p.IsDefined(typeof(DeviceTypeAttribute))).ToArray();
                if (tps != null && tps.Length > 0)
                {
                    types.AddRange(tps);
                }
            }

            if (types == null || types.Count() == 0)
            {
                return;
            }

            //3.获取设备类型
            DeviceInfos.AddRange(types.Select(m => m.GetCustomAttribute<DeviceTypeAttribute>().DeviceType.ToString()));
        }

        /// <summary>
        /// Turns a device-type name into that device's model names. The name is parsed into
        /// DeviceType; Enum.Parse throws ArgumentException for a name that is not a member. The
        /// first type across PrismProvider.Assemblies whose DeviceTypeAttribute has that value is
        /// chosen, and the Description texts of its public static fields carrying
        /// DescriptionAttribute are returned in GetFields order. It returns null when no type
        /// matches; callers treat null or an empty list as nothing to show.
        /// </summary>
        List<string> GetDeviceCatelogInfos(string deviceType)
        {
            List<string> fields = new List<string>();
            var dev = (DeviceType)Enum.Parse(typeof(DeviceType), deviceType);

            //1.获取所有的程序集
            var assemblys = PrismProvider.Assemblies;

            Type type = null;
            foreach (var assembly in assemblys)
            {
                //2.获取所有的类型
                var tps = assembly.GetTypes().Where(p => p.IsDefined(typeof(DeviceTypeAttribute))).ToArray();
                if (tps != null && tps.Length > 0)
                {
                    // Within an assembly only the first match is taken, and the loop stops at the
                    // first assembly that has one, so assembly order decides between two types
                    // declaring the same device.
                    type = tps.FirstOrDefault(m => m.GetCustomAttribute<DeviceTypeAttribute>().DeviceType == dev);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            if (type == null)
            {
                return null;
            }
            //3.获取字段
            FieldInfo[] infos = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            if (infos == null)
            {
                return null;
            }
            // Fields without a DescriptionAttribute are skipped; the query is deferred until
            // ToList runs below.
            var listInfo = infos.Where(m => m.IsDefined(typeof(DescriptionAttribute), false))
                .Select(m => m.GetCustomAttribute<DescriptionAttribute>().Description);
            if (listInfo is null)
            {
                return null;
            }
            return listInfo.ToList();
        }


        /// <summary>
        /// Sorts Data.GradingTrays by Index in place and gives each row the grading-1 update, copy
        /// and delete commands. It runs after every add, copy and edit, so an appended row moves to
        /// its Index position and a new row gets its commands. For example, indexes 3, 1, 2 become
        /// 1, 2, 3. A null or empty list is left alone.
        /// </summary>
        void UpdateGrayInfo()
        {
            if (Data.GradingTrays == null || Data.GradingTrays.Count == 0)
            {
                return;
            }
            //重新对挡位列表信息排序
            var data = Data.GradingTrays.OrderBy(t => t.Index).ToList();
            // ToList above takes the sorted snapshot before Clear empties the source. Clearing and
            // refilling keeps the same collection object, so anything bound to Data.GradingTrays
            // keeps watching it.
            Data.GradingTrays.Clear();
            Data.GradingTrays.AddRange(data);

            //设置挡位列表信息的功能
            foreach (var item in Data.GradingTrays)
            {
                // Each read of a command property makes a new DelegateCommand, so every row gets
                // its own instance; they act alike because each one reads Data when it runs.
                item.UpdateCommand = GradingUpdateCommand;
                item.CopyCommand = GradingCopyCommand;
                item.DeleteCommand = GradingDeleteCommand;
            }

        }

        /// <summary>
        /// Same steps as UpdateGrayInfo, applied to Data.Grading2Trays and wiring the grading-2
        /// commands.
        /// </summary>
        void UpdateGray2Info()
        {
            if (Data.Grading2Trays == null || Data.Grading2Trays.Count == 0)
            {
                return;
            }
            //重新对挡位列表信息排序
            var data = Data.Grading2Trays.OrderBy(t => t.Index).ToList();
            Data.Grading2Trays.Clear();
            Data.Grading2Trays.AddRange(data);

            //设置挡位列表信息的功能
            foreach (var item in Data.Grading2Trays)
            {
                item.UpdateCommand = Grading2UpdateCommand;
                item.CopyCommand = Grading2CopyCommand;
                item.DeleteCommand = Grading2DeleteCommand;
            }
        }

        /// <summary>
        /// Same steps for Data.FlowLinePositions, wiring the flow-line commands to each node.
        /// </summary>
        void UpdateFlowLineInfo()
        {
            if (Data.FlowLinePositions == null || Data.FlowLinePositions.Count == 0)
            {
                return;
            }
            //重新对流水线节点列表信息排序
            var data = Data.FlowLinePositions.OrderBy(t => t.Index).ToList();
            Data.FlowLinePositions.Clear();
            Data.FlowLinePositions.AddRange(data);

            //设置流水线节点列表信息的功能
            foreach (var item in Data.FlowLinePositions)
            {
                item.UpdateCommand = FlowLineUpdateCommand;
                item.CopyCommand = FlowLineCopyCommand;
                item.DeleteCommand = FlowLineDeleteCommand;
            }
        }

        #region 流水线节点信息的功能

        /// <summary>
        /// Adds a flow-line node. The child dialog gets the project Id and the next index, Count +
        /// 1, so 4 nodes give 5. On OK the returned model is appended and the list re-sorted and
        /// wired. Then the whole project is saved; a failed save only shows a warning, and the row
        /// stays in the list.
        /// </summary>
        public ICommand FlowLineCommand => new DelegateCommand(() =>
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Add("title", "添加流水线节点信息");
            parameters.Add("type", OperationType.Insert);
            parameters.Add("index", Data.FlowLinePositions.Count + 1);
            parameters.Add("id", Data.Id);
            PrismProvider.DialogService.ShowDialog("FlowLineInfoView", parameters, res =>
            {
                if (res.Result != ButtonResult.OK)
                {
                    return;
                }
                var model = res.Parameters.GetValue<FlowLinePositionModel>("model");
                Data.FlowLinePositions.Add(model);

                // FlowLinePositionsCount is kept equal to the list size so that the following
                // UpdateProject stores the new count.
                Data.FlowLinePositionsCount = Data.FlowLinePositions.Count;

                UpdateFlowLineInfo();
                if (!UpdateProject())
                {
                    MessageBox.Show("更新流水线节点数量信息失败", "更新项目信息失败提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            });

        });

        /// <summary>
        /// Like FlowLineCommand, but the dialog runs in Copy mode and starts from the chosen row's
        /// data. The offered index is still Count + 1, not the source row's index.
        /// </summary>
        public ICommand FlowLineCopyCommand => new DelegateCommand<FlowLinePositionModel>(m =>
        {
            // A copy of the source row goes to the dialog with Id 0, so it is saved as a new row;
            // the listed row keeps its Id.
            m = m.Adapt<FlowLinePositionModel>();
            m.Id = 0;
            DialogParameters parameters = new DialogParameters();
            parameters.Add("title", "复制流水线节点信息功能");
            parameters.Add("type", OperationType.Copy);
            parameters.Add("index", Data.FlowLinePositions.Count + 1);
            parameters.Add("id", Data.Id);
            parameters.Add("data", m);
            PrismProvider.DialogService.ShowDialog("FlowLineInfoView", parameters, res =>
            {
                if (res.Result != ButtonResult.OK)
                {
                    return;
                }
                var model = res.Parameters.GetValue<FlowLinePositionModel>("model");
                Data.FlowLinePositions.Add(model);

                Data.FlowLinePositionsCount = Data.FlowLinePositions.Count;

                UpdateFlowLineInfo();
                if (!UpdateProject())
                {
                    MessageBox.Show("复制流水线节点数量信息失败", "复制项目信息失败提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            });

        });

        /// <summary>
        /// Edits a node. The dialog gets the row itself in Update mode; on OK the listed row with
        /// the same Id is replaced by the returned model and the list re-sorted. The project is not
        /// saved here, and the count does not change.
        /// </summary>
        public ICommand FlowLineUpdateCommand => new DelegateCommand<FlowLinePositionModel>(m =>
        {

            DialogParameters parameters = new DialogParameters();
            parameters.Add("title", "更新流水线节点信息功能");
            parameters.Add("type", OperationType.Update);
            parameters.Add("data", m);
            PrismProvider.DialogService.ShowDialog("FlowLineInfoView", parameters, res =>
            {
                if (res.Result != ButtonResult.OK)
                {
                    return;
                }
                var model = res.Parameters.GetValue<FlowLinePositionModel>("model");
                // First matches by Id, so the returned model must keep the Id of a row that is in
                // the list.
                var mdel = Data.FlowLinePositions.First(x => x.Id == model.Id);
                Data.FlowLinePositions.Remove(mdel);
                Data.FlowLinePositions.Add(model);

                UpdateFlowLineInfo();

            });

        });

        /// <summary>
        /// Deletes a node after a Yes answer. The row is mapped to a FlowLinePosition and deleted
        /// by Id through SqlSugar, and the popup reports success when at least one row was
        /// affected. Then the row leaves the list and the project is saved with the lower count.
        /// </summary>
        public ICommand FlowLineDeleteCommand => new DelegateCommand<FlowLinePositionModel>(m =>
        {
            if (MessageBox.Show($"是否删除流水线节点【{m.Index}】信息", "删除提醒", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // Adapt gives an entity copy, whose Id feeds the delete filter and whose Index
                // feeds the popup text.
                var entity = m.Adapt<FlowLinePosition>();
                int res = PrismProvider.DB.Deleteable<FlowLinePosition>().Where(m => m.Id == entity.Id).ExecuteCommand();

                PopupBox.Show($"流水线节点【{entity.Index}】的信息删除【{(res > 0 ? "成功" : "失败")}】");
                Data.FlowLinePositions.Remove(m);
                Data.FlowLinePositionsCount = Data.FlowLinePositions.Count;
                if (!UpdateProject())
                {
                    MessageBox.Show("更新流水线节点数量信息失败", "更新项目信息失败提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
        });

        #endregion


        #region 分档机1挡位信息的功能

        /// <summary>
        /// Adds a grading-1 tray. The dialog gets GradingDeviceType.Grading1, the next index Count
        /// + 1, and a tray range starting at 1 with Data.GradingCount as its size. On OK the tray
        /// is appended, MaxTrays becomes the number of trays, and the list is re-sorted before the
        /// project is saved.
        /// </summary>
        public ICommand GradingCommand => new DelegateCommand(() =>
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Add("title", "添加分档机1挡位信息");
            parameters.Add("type", OperationType.Insert);
            parameters.Add("deviceIndex", GradingDeviceType.Grading1);
            parameters.Add("index", Data.GradingTrays.Count + 1);
            parameters.Add("id", Data.Id);
            parameters.Add("count", Data.GradingCount);
            parameters.Add("countStart", 1);
            PrismProvider.DialogService.ShowDialog("GradingTrayInfoView", parameters, res =>
            {
                if (res.Result != ButtonResult.OK)
                {
                    return;
                }
                var model = res.Parameters.GetValue<GradingTrayModel>("model");
                Data.GradingTrays.Add(model);
                // MaxTrays follows the list size so that the save below stores it.
                Data.MaxTrays = Data.GradingTrays.Count;

                UpdateGrayInfo();
                if (!UpdateProject())
                {
                    MessageBox.Show("添加挡位1数量信息失败", "添加项目信息失败提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            });

        });

        /// <summary>
        /// Grading-2 indexes continue after the grading-1 range. With GradingCount 10 and 2
        /// grading-2 trays, the next index is 2 + 10 + 1 = 13 and countStart is 11. MaxTrays2
        /// tracks this list's size the way MaxTrays does for grading 1.
        /// </summary>
        public ICommand Grading2Command => new DelegateCommand(() =>
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Add("title", "添加分档机2挡位信息");
            parameters.Add("deviceIndex", GradingDeviceType.Grading2);
            parameters.Add("type", OperationType.Insert);
            parameters.Add("index", Data.Grading2Trays.Count + Data.GradingCount + 1);
            parameters.Add("id", Data.Id);
            parameters.Add("count", Data.Grading2Count);
            parameters.Add("countStart", Data.GradingCount + 1);
            PrismProvider.DialogService.ShowDialog("GradingTrayInfoView", parameters, res =>
            {
                if (res.Result != ButtonResult.OK)
                {
                    return;
                }
                var model = res.Parameters.GetValue<GradingTrayModel>("model");
                Data.Grading2Trays.Add(model);
                Data.MaxTrays2 = Data.Grading2Trays.Count;

                UpdateGray2Info();


                if (!UpdateProject())
                {
                    MessageBox.Show("添加挡位2数量信息失败", "添加项目信息失败提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            });

        });

        /// <summary>
        /// Copies a grading-1 tray with the same parameters as GradingCommand, plus the copied tray
        /// under "data", in Copy mode.
        /// </summary>
        public ICommand GradingCopyCommand => new DelegateCommand<GradingTrayModel>(m =>
        {
            // A copy of the source tray goes to the dialog with Id 0, so it is inserted as a new
            // row; the tray shown in the list keeps its Id.
            m = m.Adapt<GradingTrayModel>();
            m.Id = 0;
            DialogParameters parameters = new DialogParameters();
            parameters.Add("title", "复制分档机1挡位信息功能");
            parameters.Add("type", OperationType.Copy);
            parameters.Add("deviceIndex", GradingDeviceType.Grading1);
            parameters.Add("index", Data.GradingTrays.Count + 1);
            parameters.Add("id", Data.Id);
            parameters.Add("count", Data.GradingCount);
            parameters.Add("countStart", 1);
            parameters.Add("data", m);
            PrismProvider.DialogService.ShowDialog("GradingTrayInfoView", parameters, res =>
            {
                if (res.Result != ButtonResult.OK)
                {
                    return;
                }
                var model = res.Parameters.GetValue<GradingTrayModel>("model");
                Data.GradingTrays.Add(model);
                Data.MaxTrays = Data.GradingTrays.Count;

                UpdateGrayInfo();
                if (!UpdateProject())
                {
                    MessageBox.Show("复制挡位1数量信息失败", "复制项目信息失败提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            });

        });

        /// <summary>
        /// Copies a grading-2 tray using the same offset index and range as Grading2Command.
        /// </summary>
        public ICommand Grading2CopyCommand => new DelegateCommand<GradingTrayModel>(m =>
        {
            // A copy with Id 0 goes to the dialog, so it is treated as a new record. The list item
            // passed in keeps its Id.
            m = m.Adapt<GradingTrayModel>();
            m.Id = 0;
            DialogParameters parameters = new DialogParameters();
            parameters.Add("title", "复制分档机2挡位信息功能");
            parameters.Add("deviceIndex", GradingDeviceType.Grading2);
            parameters.Add("type", OperationType.Copy);
            parameters.Add("index", Data.Grading2Trays.Count + Data.GradingCount + 1);
            parameters.Add("id", Data.Id);
            parameters.Add("count", Data.Grading2Count);
            parameters.Add("countStart", Data.GradingCount + 1);
            parameters.Add("data", m);
            PrismProvider.DialogService.ShowDialog("GradingTrayInfoView", parameters, res =>
            {
                if (res.Result != ButtonResult.OK)
                {
                    return;
                }
                var model = res.Parameters.GetValue<GradingTrayModel>("model");
                Data.Grading2Trays.Add(model);
                Data.MaxTrays2 = Data.Grading2Trays.Count;

                UpdateGray2Info();
                if (!UpdateProject())
                {
                    MessageBox.Show("复制挡位2数量信息失败", "复制项目信息失败提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            });

        });

        /// <summary>
        /// Edits a grading-1 tray; only the range and the tray itself go to the dialog. On OK the
        /// tray with the same Id is swapped for the returned one and the list re-sorted. There is
        /// no project save and no change to MaxTrays.
        /// </summary>
        public ICommand GradingUpdateCommand => new DelegateCommand<GradingTrayModel>(m =>
        {

            DialogParameters parameters = new DialogParameters();
            parameters.Add("title", "更新分档机1挡位信息功能");
            parameters.Add("deviceIndex", GradingDeviceType.Grading1);
            parameters.Add("type", OperationType.Update);
            parameters.Add("countStart", 1);
            parameters.Add("count", Data.GradingCount);
            parameters.Add("data", m);
            PrismProvider.DialogService.ShowDialog("GradingTrayInfoView", parameters, res =>
            {
                if (res.Result != ButtonResult.OK)
                {
                    return;
                }
                var model = res.Parameters.GetValue<GradingTrayModel>("model");
                var mdel = Data.GradingTrays.First(x => x.Id == model.Id);
                Data.GradingTrays.Remove(mdel);
                Data.GradingTrays.Add(model);

                UpdateGrayInfo();

            });

        });

        /// <summary>
        /// Grading-2 edit, with countStart GradingCount + 1 so the dialog sees the same range that
        /// was used when the tray was added.
        /// </summary>
        public ICommand Grading2UpdateCommand => new DelegateCommand<GradingTrayModel>(m =>
        {
            DialogParameters parameters = new DialogParameters();
            parameters.Add("title", "更新分档机2挡位信息功能");
            parameters.Add("deviceIndex", GradingDeviceType.Grading2);
            parameters.Add("type", OperationType.Update);
            parameters.Add("countStart", Data.GradingCount + 1);
            parameters.Add("count", Data.Grading2Count);
            parameters.Add("data", m);
            PrismProvider.DialogService.ShowDialog("GradingTrayInfoView", parameters, res =>
            {
                if (res.Result != ButtonResult.OK)
                {
                    return;
                }
                var model = res.Parameters.GetValue<GradingTrayModel>("model");
                var mdel = Data.Grading2Trays.First(x => x.Id == model.Id);
                Data.Grading2Trays.Remove(mdel);
                Data.Grading2Trays.Add(model);
                UpdateGray2Info();
            });
        });


        /// <summary>
        /// Deletes a grading-1 tray by Id after confirmation and reports the affected-row result.
        /// It then drops the tray from the list, sets MaxTrays to the remaining count and saves the
        /// project.
        /// </summary>
        public ICommand GradingDeleteCommand => new DelegateCommand<GradingTrayModel>(m =>
        {
            if (MessageBox.Show($"是否删除挡位【{m.Index}】信息", "删除提醒", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var entity = m.Adapt<GradingTray>();
                int res = PrismProvider.DB.Deleteable<GradingTray>().Where(m => m.Id == entity.Id).ExecuteCommand();

                PopupBox.Show($"挡位【{entity.Index}】的信息删除【{(res > 0 ? "成功" : "失败")}】");
                Data.GradingTrays.Remove(m);
                Data.MaxTrays = Data.GradingTrays.Count;
                if (!UpdateProject())
                {
                    MessageBox.Show("更新分档机1挡位数量信息失败", "更新项目信息失败提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
        });

        /// <summary>
        /// Same steps for grading 2, updating MaxTrays2 instead.
        /// </summary>
        public ICommand Grading2DeleteCommand => new DelegateCommand<GradingTrayModel>(m =>
        {
            if (MessageBox.Show($"是否删除挡位【{m.Index}】信息", "删除提醒", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                var entity = m.Adapt<GradingTray>();
                int res = PrismProvider.DB.Deleteable<GradingTray>().Where(m => m.Id == entity.Id).ExecuteCommand();

                PopupBox.Show($"挡位【{entity.Index}】的信息删除【{(res > 0 ? "成功" : "失败")}】");
                Data.Grading2Trays.Remove(m);
                Data.MaxTrays2 = Data.Grading2Trays.Count;
                if (!UpdateProject())
                {
                    MessageBox.Show("更新分档机2挡位数量信息失败", "更新项目信息失败提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        });
        #endregion

        /// <summary>
        /// Closes without saving; anything already saved by the row commands stays saved.
        /// </summary>
        public ICommand CancelCommand => new DelegateCommand(() =>
        {
            CloseDialog(ButtonResult.Cancel);
        });

        /// <summary>
        /// Saves the whole project and closes with OK only when UpdateProject returns true; after a
        /// failure the dialog stays open behind the popup.
        /// </summary>
        public ICommand ConfirmCommand => new DelegateCommand(() =>
        {
            var res = UpdateProject();
            PopupBox.Show("【更新】项目结果:" + (res ? "成功" : "失败"));
            if (res)
            {
                CloseDialog(ButtonResult.OK);
            }
        });

        /// <summary>
        /// 更新项目信息
        /// </summary>
        /// <returns></returns>
        bool UpdateProject()
        {
            // Layers are copied into Data.Ingredients first, because the entity below is mapped
            // from Data and saved together with its Ingredients navigation; without this step,
            // stale layer settings would be stored.
            SetIngredient();
            var entity = Data.Adapt<ProjectConfig>();
            // A null mapping result counts as a failed save.
            if (entity is null)
            {
                return false;
            }
            // The password lives only in the view model, so it is written into ExtraProperty on
            // every save. The "p:" prefix is what OnDialogOpened strips off (up to the first colon).
            entity.ExtraProperty = "p:" + Password;

            // When a grading device is disabled, its name and type are blanked on the saved entity
            // only; Data in memory keeps its values.
            if (entity.GradingDeviceEnabled == false)
            {
                entity.GradingDeviceName = String.Empty;
                entity.GradingDeviceType = String.Empty;
            }
            if (entity.GradingDevice2Enabled == false)
            {
                entity.GradingDevice2Name = String.Empty;
                entity.GradingDevice2Type = String.Empty;
            }

            // UpdateNav updates the project row and its Ingredients navigation in one call, and
            // ExecuteCommand's bool becomes the result.
            return PrismProvider.DB.UpdateNav(entity).Include(m => m.Ingredients).ExecuteCommand();
        }



        /// <summary>
        /// Creates a project from the current Data. An empty name stops with a prompt; otherwise
        /// the entity is inserted, and the entity returned by the insert is mapped back into Data.
        /// </summary>
        public ICommand CreateProjectCommand => new DelegateCommand(() =>
        {
            if (string.IsNullOrEmpty(Data.ProjectName))
            {
                PopupBox.Show("请输入项目名称");
                return;
            }
            var entity = Data.Adapt<ProjectConfig>();
            //插入到以后应该是自动返回id的阿
            entity = PrismProvider.DB.Insertable(entity).ExecuteReturnEntity();
            if (entity != null)
            {
                // Replacing Data with the inserted entity gives it its stored Id. The setter then
                // switches the view to edit mode through the visibility flags and the re-raised
                // commands.
                Data = entity.Adapt<ProjectConfigModel>();
                PopupBox.Show("项目【"+entity.ProjectName+"】创建成功");
            }
        });

        /// <summary>
        /// Builds Layers from the stored ingredients of a saved project. A layer flag is true only
        /// when the stored value equals the matching command text. For example, an Angle equal to
        /// AngleOkCmd sets IsAngle, and a Rotate equal to RotateLeftCmd sets RotateLeft. An unsaved
        /// project, or one without ingredients, leaves Layers untouched, which is why the import
        /// path clears Layers before calling this.
        /// </summary>
        public void RefreshIngredient()
        {
            if (Data.Id == 0)
            {
                return;
            }
            var ings = Data.Ingredients;
            if (ings == null || ings.Count == 0)
            {
                return;
            }
            // Existing layers are replaced only when there are ingredients to show.
            Layers.Clear();
            foreach (var ing in ings)
            {
                Layers.Add(new LayerModel
                {
                    LayerNo = ing.LayerNo,
                    AngleEnabled = Data.AngleEnabled,
                    FlipEnabled = Data.FlipEnabled,
                    RotateEnabled = Data.RotateEnabled,
                    IsAngle = !string.IsNullOrEmpty(ing.Angle) && ing.Angle.ToString() == Data.AngleOkCmd,
                    IsFlip = !string.IsNullOrEmpty(ing.Flip) && ing.Flip.ToString() == Data.FlipOkCmd,
                    RotateLeft = !string.IsNullOrEmpty(ing.Rotate) && ing.Rotate.ToString() == Data.RotateLeftCmd,
                    RotateRight = !string.IsNullOrEmpty(ing.Rotate) && ing.Rotate.ToString() == Data.RotateRightCmd
                }); ;
            }
        }
        /// <summary>
        /// Inverse of RefreshIngredient: replaces Data.Ingredients with one IngredientModel per
        /// layer and writes the Ok or Ng command text for angle and flip. Rotate gets RotateNgCmd
        /// when neither direction is set, and the left command whenever RotateLeft is set, even if
        /// RotateRight is set too. With an empty Layers, the existing ingredients are kept
        /// unchanged.
        /// </summary>
        public void SetIngredient()
        {
            var ings = Data.Ingredients;
            if (Layers == null || Layers.Count == 0)
            {
                return;
            }
            // The list is rebuilt, not merged, so each save stores exactly the current layers with
            // Data.Id as their ProjectId. A stored value that was neither the Ok nor the Ng text
            // comes back as Ng once it passes through Layers.
            ings.Clear();
            foreach (var layer in Layers)
            {
                var ingredient = new IngredientModel();
                ingredient.ProjectId = Data.Id;
                ingredient.LayerNo = layer.LayerNo;
                ingredient.Angle = layer.IsAngle ? Data.AngleOkCmd : Data.AngleNgCmd;
                ingredient.Flip = layer.IsFlip ? Data.FlipOkCmd : Data.FlipNgCmd;
                ingredient.Rotate = !layer.RotateLeft && !layer.RotateRight ?
                    Data.RotateNgCmd : (layer.RotateLeft ? Data.RotateLeftCmd : Data.RotateRightCmd);
                ings.Add(ingredient);
            }
        }

        /// <summary>
        /// Rebuilds Layers with Data.MaxLayers blank layers numbered "1" to "N", copying only the
        /// three enabled flags from Data; for example, 3 gives "1", "2", "3". Existing per-layer
        /// choices are discarded. A zero or negative count shows a warning and leaves Layers as it
        /// is.
        /// </summary>
        public ICommand SetMaxLayersCommand => new DelegateCommand(() =>
        {
            if (Data.MaxLayers <= 0)
            {
                MessageBox.Show("层数不能小于0", "层数错误", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Layers.Clear();
            for (int i = 0; i < Data.MaxLayers; i++)
            {
                Layers.Add(new LayerModel
                {
                    LayerNo = $"{i + 1}",
                    AngleEnabled = Data.AngleEnabled,
                    FlipEnabled = Data.FlipEnabled,
                    RotateEnabled = Data.RotateEnabled
                });
            }

        });

        /// <summary>
        /// 流水线信息的设备类型切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void FlowLineDeviceComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Uses Data.FlowLineDeviceType, not the event arguments, to look up the models.
            UpdateFlowLineDevices();
        }

        /// <summary>
        /// 更新流水线设备信息
        /// </summary>
        void UpdateFlowLineDevices()
        {
            // Refills FlowLineDeviceCatelogInfos for the current flow-line device type. An empty
            // type, or a null or empty lookup, returns early and keeps the previous list.
            var value = Data.FlowLineDeviceType;
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            var catalogInfos = GetDeviceCatelogInfos(value);
            if (catalogInfos == null || catalogInfos.Count == 0)
            {
                return;
            }
            FlowLineDeviceCatelogInfos.Clear();
            FlowLineDeviceCatelogInfos.AddRange(catalogInfos);
        }

        /// <summary>
        /// 分档机1信息的设备类型切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GradingDeviceComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Uses Data.GradingDeviceType, not the event arguments, to look up the models.
            UpdateGradingDevices();
        }

        /// <summary>
        /// 更新分档机1设备信息
        /// </summary>
        void UpdateGradingDevices()
        {
            // Same refresh for grading device 1; a failed lookup keeps the previous list.
            var value = Data.GradingDeviceType;
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            var catalogInfos = GetDeviceCatelogInfos(value);
            if (catalogInfos == null || catalogInfos.Count == 0)
            {
                return;
            }
            GradingDeviceCatelogInfos.Clear();
            GradingDeviceCatelogInfos.AddRange(catalogInfos);
        }

        /// <summary>
        /// 分档机2号信息的设备类型切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GradingDevice2ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Uses Data.GradingDevice2Type, not the event arguments, to look up the models.
            UpdateGradingDevices2();
        }

        /// <summary>
        /// 更新分档机2设备信息
        /// </summary>
        void UpdateGradingDevices2()
        {
            // Same refresh for grading device 2; a failed lookup keeps the previous list.
            var value = Data.GradingDevice2Type;
            if (string.IsNullOrEmpty(value))
            {
                return;
            }
            var catalogInfos = GetDeviceCatelogInfos(value);
            if (catalogInfos == null || catalogInfos.Count == 0)
            {
                return;
            }
            GradingDevice2CatelogInfos.Clear();
            GradingDevice2CatelogInfos.AddRange(catalogInfos);
        }

        public ICommand ExportProjectCommand => new DelegateCommand(() =>
        {
            try
            {
                // The exported file holds the ProjectConfig entity mapped from Data as it is in
                // memory now, not one read back from the database.
                var project = Data.Adapt<ProjectConfig>();

                Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
                saveFileDialog.Filter = "配置文件 (*.galvevex)|*.galvevex|所有文件 (*.*)|*.*";
                saveFileDialog.DefaultExt = "galvevex";
                saveFileDialog.FileName = project.ProjectName;
                var result = saveFileDialog.ShowDialog();
                // A cancelled dialog ends the export without any message.
                if (result == false)
                {
                    return;
                }
                if (string.IsNullOrEmpty(saveFileDialog.FileName))
                {
                    return;
                }

                string path = "";
                // Any ".galvevex" text is stripped from the chosen name and the extension is
                // appended once, so "a.galvevex" saves as "a.galvevex" rather than
                // "a.galvevex.galvevex".
                saveFileDialog.FileName = saveFileDialog.FileName.Replace(".galvevex", "");
                path = saveFileDialog.FileName + ".galvevex";

                // JsonHelper.Save writes the project to the chosen path. Any exception from the
                // dialog or the save is reported in a message box instead of escaping the command.
                JsonHelper.Save(project, path);
                MessageBox.Show("文件已保存");
            }
            catch (Exception ex)
            {
                MessageBox.Show("文件已保存出错:" + ex.Message);
            }
        });

        /// <summary>
        /// Imports a project file as a new project. The JSON is loaded into a ProjectConfig, and
        /// after confirmation it is inserted with its ingredients, both tray lists and its
        /// flow-line nodes.
        /// </summary>
        public ICommand ImportProjectCommand => new DelegateCommand(() =>
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "配置文件 (*.galvevex)|*.galvevex|所有文件 (*.*)|*.*";
            // GetValueOrDefault treats a null dialog result the same as a cancel.
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                var entity = JsonHelper.Load<ProjectConfig>(openFileDialog.FileName);
                if (entity != null)
                {
                    //这里进行插入操作
                    var res = MessageBox.Show("项目文件读取成功，是否导入当前项目的配置?", "保存项目提示", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    if (res == MessageBoxResult.Cancel)
                    {
                        return;
                    }

                    // The exported Id is reset to 0 and IsEnabled to false before the insert.
                    entity.Id = 0;
                    entity.IsEnabled = false;
                    //插入到以后应该是自动返回id的阿
                    entity = PrismProvider.DB
                        .InsertNav(entity)
                        .Include(m => m.Ingredients)
                        .Include(m => m.GradingTrays)
                        .Include(m => m.Grading2Trays)
                        .Include(m => m.FlowLinePositions)
                        .ExecuteReturnEntity();
                    if (entity != null)
                    {
                        // Assigning Data raises change notifications for the visibility flags and
                        // commands, so the view switches from "create" mode to edit mode. Its rows,
                        // layers and password are then set up as OnDialogOpened does, so a save
                        // keeps what was imported.
                        Data = entity.Adapt<ProjectConfigModel>();
                        UpdateGrayInfo();
                        UpdateGray2Info();
                        UpdateFlowLineInfo();
                        Layers.Clear();
                        RefreshIngredient();
                        Password = Data.GetPassword();

                        PopupBox.Show("项目【" + entity.ProjectName + "】导入成功");
                    }

                }
                else
                {
                    // A null result from JsonHelper.Load is reported as a failed read.
                    MessageBox.Show("文件读取失败");
                }
            }
        });

        /// <summary>
        /// Tests a connection chosen by the command parameter: "1"/"2" use the scanner, "3"/"4" the
        /// flow line, "5"/"6" grading device 1 and "7"/"8" grading device 2. Odd values pass false
        /// and even values pass true as PintHost's third argument. A missing IP shows a message and
        /// returns without a result box. Any other parameter leaves result false and reports
        /// failure, and exceptions are shown as errors.
        /// </summary>
        public ICommand TcpTestCommand => new DelegateCommand<string>((string index) =>
        {
            // A null Data ends the test without any message.
            if (Data == null)
            {
                return;
            }
            bool result = false;
            try
            {
                switch (index)
                {
                    case "1":
                        if (string.IsNullOrEmpty(Data.ScannerIp))
                        {
                            MessageBox.Show("未配置扫码枪IP");
                            return;
                        }
                        result = WellaVia.Cores.NetHelper.PintHost(Data.ScannerIp, Data.ScannerPort, false);
                        break;
                    case "2":
                        if (string.IsNullOrEmpty(Data.ScannerIp))
                        {
                            MessageBox.Show("未配置扫码枪IP");
                            return;
                        }
                        result = WellaVia.Cores.NetHelper.PintHost(Data.ScannerIp, Data.ScannerPort, true);
                        break;
                    case "3":
                        if (string.IsNullOrEmpty(Data.FlowLineDeviceIp))
                        {
                            MessageBox.Show("未配置流水线IP");
                            return;
                        }
                        result = WellaVia.Cores.NetHelper.PintHost(Data.FlowLineDeviceIp, Data.FlowLineDevicePort, false);
                        break;
                    case "4":
                        if (string.IsNullOrEmpty(Data.FlowLineDeviceIp))
                        {
                            MessageBox.Show("未配置流水线IP");
                            return;
                        }
                        result = WellaVia.Cores.NetHelper.PintHost(Data.FlowLineDeviceIp, Data.FlowLineDevicePort, true);
                        break;

                    case "5":
                        if (string.IsNullOrEmpty(Data.GradingDeviceIp))
                        {
                            MessageBox.Show("未配置分档机1IP");
                            return;
                        }
                        result = WellaVia.Cores.NetHelper.PintHost(Data.GradingDeviceIp, Data.GradingDevicePort, false);
                        break;
                    case "6":
                        if (string.IsNullOrEmpty(Data.GradingDeviceIp))
                        {
                            MessageBox.Show("未配置分档机1IP");
                            return;
                        }
                        result = WellaVia.Cores.NetHelper.PintHost(Data.GradingDeviceIp, Data.GradingDevicePort, true);
                        break;
                    case "7":
                        if (string.IsNullOrEmpty(Data.GradingDevice2Ip))
                        {
                            MessageBox.Show("未配置分档机2IP");
                            return;
                        }
                        result = WellaVia.Cores.NetHelper.PintHost(Data.GradingDevice2Ip, Data.GradingDevice2Port, false);
                        break;
                    case "8":
                        if (string.IsNullOrEmpty(Data.GradingDevice2Ip))
                        {
                            MessageBox.Show("未配置分档机2IP");
                            return;
                        }
                        result = WellaVia.Cores.NetHelper.PintHost(Data.GradingDevice2Ip, Data.GradingDevice2Port, true);
                        break;
                    default:
                        break;
                }
                // Reached by every case that did not return early, including unknown parameters.
                MessageBox.Show("操作结果: " + (result ? "成功" : "失败"), "网络测试结果提示");
            }
            catch (Exception ex)
            {
                MessageBox.Show("操作出错: " + ex.Message, "网络测试结果提示");
            }
        });



    }
}
