/*
 * Edits the project configuration. The constructor loads the first stored row with a positive Id,
 * or starts a blank model, and refills the shared endian and protocol name lists by reflection.
 * Confirm maps the model back to the entity, inserts or updates it and publishes
 * UpdateProjetEvent. Export writes the model to a .huli file through JsonHelper, and import reads
 * one back into the form without saving it. ProConfig is the state every command reads and
 * replaces.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Commands;
using Prism.Events;
using Prirelin.Wpf.Barcodes.Events;
using Prirelin.Wpf.Barcodes.Interfaces;
using Prirelin.Wpf.Barcodes.Models;
using System;
using System.Windows;
using System.Windows.Input;
using WellaVia.Utilities.ComTypes;
using Mapster;
using System.Collections.ObjectModel;
using System.Reflection;
using Prirelin.Wpf.Barcodes.Domains;
using Microsoft.Extensions.Options;
using WellaVia.Utilities;
using System.ComponentModel;
using Cores.Ioc;
using Cores.Helpers;
using Microsoft.Win32;

namespace Prirelin.Wpf.Barcodes.ViewModels
{
    /// <summary>
    /// 项目配置模型
    /// </summary>
    public class ProjectConfigViewModel : ObservableObject
    {
        /// <summary>
        /// 事件流
        /// </summary>
        private readonly IEventAggregator _ea;
        private readonly IProjectConfigService _projectConfigService;

        /// <summary>
        /// These lists are static and shared by every instance; each constructor clears and refills
        /// both, so they match the last instance created.
        /// </summary>
        public static ObservableCollection<string> EndianTypes { get; set; } = new ObservableCollection<string>();

        public static ObservableCollection<string> PlcProtoTypeNames { get; set; } = new ObservableCollection<string>();

        /// <summary>
        /// 项目诶之字段
        /// </summary>
        private ProjectConfigModel proConfig;

        /// <summary>
        /// 项目诶之字段
        /// </summary>
        public ProjectConfigModel ProConfig
        {
            get => proConfig;
            set
            {
                if (Equals(proConfig, value))
                    return;
                proConfig = value;
                // ExportConfigCommand is re-raised too, so bindings fetch a new command instance
                // after the model is replaced.
                this.OnPropertyChanged(nameof(ExportConfigCommand));
                this.OnPropertyChanged(nameof(ProConfig));
            }
        }

        public ProjectConfigViewModel(IEventAggregator ea, IProjectConfigService projectConfigService)
        {
            _ea = ea;
            this._projectConfigService = projectConfigService;
            // Waits synchronously on the async query. The first row with a positive Id counts as
            // the project's configuration; if there is none, a blank model with Id 0 is used.
            var stored = _projectConfigService.GetAsync(m => m.Id > 0).GetAwaiter().GetResult();
            ProConfig = stored?.Adapt<ProjectConfigModel>() ?? new ProjectConfigModel();
            // Unset flags become false so that bindings always get a definite value; stored values
            // are kept.
            ProConfig.InpositionAddressIsBool = ProConfig.InpositionAddressIsBool ?? false;
            ProConfig.ReleaseAddressIsBool = ProConfig.ReleaseAddressIsBool ?? false;
            GetEndianTypes();
            GetProtocolTypes();
        }

        /// <summary>
        /// 确认修改
        /// </summary>
        public ICommand ConfirmCommand
        {
            get => new DelegateCommand(async () =>
            {
                // Nothing is written unless the user answers Yes.
                if (MessageBox.Show("是否更新项目配置?", "更新提醒", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;
                var entity = ProConfig.Adapt<ProjectConfig>();
                bool res = false;
                // Id 0 means no stored row yet, so it is inserted and its new Id kept, so the next
                // confirm updates it; imported configs reach here with the Id of the configuration
                // they replace.
                if (entity.Id == 0)
                {
                    var added = await _projectConfigService.InsertAsync(entity);
                    res = added != null;
                    if (res)
                        ProConfig.Id = added.Id;
                }
                else
                    res = await _projectConfigService.UpdateAsync(entity);
                MessageBox.Show("更新结果:" + (res ? "成功" : "失败"), "更新提醒");
                // The update event is published after both success and failure.
                _ea.GetEvent<UpdateProjetEvent>().Publish(true);
            });
        }

        /// <summary>
        /// 获取字序类型
        /// </summary>
        private void GetEndianTypes()
        {
            EndianTypes.Clear();
            var type = typeof(EndianType);
            // The names of all public static fields of EndianType become the list entries.
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (FieldInfo field in fields)
            {
                EndianTypes.Add(field.Name);
            }
        }

        /// <summary>
        /// 获取协议类型
        /// </summary>
        private void GetProtocolTypes()
        {
            PlcProtoTypeNames.Clear();
            var type = typeof(ProtocolType);
            var fields = type.GetFields(BindingFlags.Public | BindingFlags.Static);
            foreach (FieldInfo field in fields)
            {
                // Only members carrying a non-blank Description are listed, and the list holds
                // those descriptions rather than member names.
                var description = field.GetCustomAttribute<DescriptionAttribute>();
                if (description != null && !string.IsNullOrWhiteSpace(description.Description))
                    PlcProtoTypeNames.Add(description.Description);
            }
        }

        /// <summary>
        /// 导出文件
        /// </summary>
        public ICommand ExportConfigCommand
        {
            get => new DelegateCommand(() =>
            {
                try
                {
                    // Export writes what the form currently holds, including unsaved edits, and
                    // suggests the project name as the file name.
                    var project = ProConfig.Adapt<ProjectConfig>();
                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Filter = "配置文件 (*.huli)|*.huli|所有文件 (*.*)|*.*";
                    dialog.DefaultExt = "huli";
                    dialog.FileName = project.ProjectName;
                    // Cancelling the dialog returns false and ends the export.
                    if (dialog.ShowDialog() == false)
                        return;
                    if (string.IsNullOrEmpty(dialog.FileName))
                        return;
                    // Strips a trailing ".huli" and appends it once, so "line.huli" and "line" both
                    // save as "line.huli"; the rest of the path stays as chosen.
                    if (dialog.FileName.EndsWith(".huli"))
                        dialog.FileName = dialog.FileName.Substring(0, dialog.FileName.Length - ".huli".Length);
                    string proPath = dialog.FileName + ".huli";
                    // Any failure while saving is caught below and shown in a message box.
                    JsonHelper.Save(project, proPath);
                    MessageBox.Show("文件已保存");
                }
                catch (Exception ex)
                {
                    MessageBox.Show("文件已保存出错:" + ex.Message);
                }
            });
        }

        public ICommand ImportConfigCommand
        {
            get => new DelegateCommand(() =>
            {
                // Import only replaces the form; nothing reaches the database until Confirm runs.
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "配置文件 (*.huli)|*.huli|所有文件 (*.*)|*.*";
                if (dialog.ShowDialog() == true)
                {
                    // A null result from Load shows the read-failure message and leaves the form
                    // unchanged.
                    var config = JsonHelper.Load<ProjectConfig>(dialog.FileName);
                    if (config != null)
                    {
                        var result = MessageBox.Show("项目文件读取成功，是否导入当前项目的配置?", "保存项目提示", MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                        if (result == MessageBoxResult.Cancel)
                            return;
                        // The imported settings take the Id of the configuration being edited, so
                        // confirming saves them over it (the file's own Id overwrites nothing).
                        config.Id = ProConfig.Id;
                        // The new model raises PropertyChanged, so the form rebinds to the
                        // imported values; its nullable flags are not reset to false as they are
                        // in the constructor.
                        ProConfig = config.Adapt<ProjectConfigModel>();
                    }
                    else
                        MessageBox.Show("文件读取失败");
                }
            });
        }
    }
}
