/*
 * Backs the help page. On construction it fills RegisterCode from LicenceHelper and asks the
 * license service whether the machine is registered, showing the returned date when it is.
 * RegisterCommand prompts for a key and passes it to the service, then validates again, so
 * RegisterDate and the message box follow the service's answer rather than just the absence of an
 * error. CopyCodeCommand puts RegisterCode on the clipboard so it can be sent off to obtain a key.
 */
using Prirelin.Wpf.Barcodes.Assets.Helpers;
using Cores.Liscenses;
using Cores.Extensions;
using Cores.Dialogs;
using Prirelin.Wpf.Barcodes.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Windows;
using System.Windows.Input;

namespace Prirelin.Wpf.Barcodes.ViewModels
{
    /// <summary>
    /// 帮助页面视图模型类，负责处理帮助页面的数据和用户交互
    /// </summary>
    public class HelpViewModel : ObservableObject
    {
        // 依赖注入的组件
        private readonly ILicenseService _licenseService;  // 许可证服务

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="licenseService">许可证服务实例</param>
        public HelpViewModel(ILicenseService licenseService)
        {
            _licenseService = licenseService;

            // 初始化注册码和授权时间
            RegisterCode = LicenceHelper.GetComputerInfoStr();
            // When the machine is not registered, RegisterDate keeps its initial placeholder
            // value.
            var (IsRegistered, RegisterDate) = _licenseService.ValidateRegisterInfo();
            if (IsRegistered)
            {
                this.RegisterDate = RegisterDate.ToDateTimeString();
            }

            // 注册命令
            RegisterCommand = new RelayCommand(() =>
            {
                // The dialog's result is a nullable bool, so only an explicit true goes on;
                // cancelling or closing the window yields false or null, and nothing happens.
                var inputDialog = new InputDialog("请输入注册码:", "", 100);
                var show = inputDialog.ShowDialog();
                if (show != null && show.Value)
                {
                    var keycode = inputDialog.Answer;
                    if (!string.IsNullOrEmpty(keycode))
                    {
                        try
                        {
                            // A return from this call alone does not count as success; the
                            // validation below decides whether the success or the failure message
                            // appears.
                            _licenseService.RegisterKeyInfo(keycode);

                            // 刷新显示授权时间
                            var (IsRegistered, RegisterDate) = _licenseService.ValidateRegisterInfo();
                            if (IsRegistered)
                            {
                                this.RegisterDate = RegisterDate.ToDateTimeString();
                                MessageBox.Show("注册成功，重启软件即可获取全部功能!", "注册提醒", MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else
                            {
                                MessageBox.Show("注册失败!", "注册提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from either registering or validating end up here, and
                            // their message is appended to the error text.
                            MessageBox.Show("注册失败出错:" + ex.Message, "注册提醒", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                }
            });
        }

        private string _registerCode;
        public string RegisterCode
        {
            get { return _registerCode; }
            set
            {
                if (!string.Equals(_registerCode, value, StringComparison.Ordinal))
                {
                    _registerCode = value;
                    // Raising a change for CopyCodeCommand makes bound controls read its getter
                    // again, which builds a new command object on each read.
                    OnPropertyChanged(nameof(CopyCodeCommand));
                    OnPropertyChanged(nameof(RegisterCode));
                }
            }
        }

        /// <summary>
        /// Shown until a validation reports the machine as registered; after that it holds the
        /// formatted registration date.
        /// </summary>
        private string _registerDate = "未注册";
        public string RegisterDate
        {
            get { return _registerDate; }
            set
            {
                if (!string.Equals(_registerDate, value, StringComparison.Ordinal))
                {
                    _registerDate = value;
                    OnPropertyChanged(nameof(RegisterDate));
                }
            }
        }

        /// <summary>
        /// Version and UpdateDate are fixed display text set here; nothing in this class assigns
        /// them later.
        /// </summary>
        private string _version = "V2.7.1";
        public string Version
        {
            get { return _version; }
            set
            {
                if (!string.Equals(_version, value, StringComparison.Ordinal))
                {
                    _version = value;
                    OnPropertyChanged(nameof(Version));
                }
            }
        }

        private string _updateDate = "2025-03-26";
        public string UpdateDate
        {
            get { return _updateDate; }
            set
            {
                if (!string.Equals(_updateDate, value, StringComparison.Ordinal))
                {
                    _updateDate = value;
                    OnPropertyChanged(nameof(UpdateDate));
                }
            }
        }

        private ICommand _registerCommand;
        /// <summary>
        /// 注册命令
        /// </summary>
        public ICommand RegisterCommand
        {
            get { return _registerCommand; }
            set
            {
                if (Equals(_registerCommand, value))
                {
                    return;
                }

                _registerCommand = value;
                OnPropertyChanged(nameof(RegisterCommand));
            }
        }

        /// <summary>
        /// 复制注册序列号命令
        /// </summary>
        public ICommand CopyCodeCommand
        {
            get
            {
                // 使用委派命令封装复制代码
                return new Prism.Commands.DelegateCommand(() =>
                {
                    // RegisterCode is read when the command runs, not when it is built, so the
                    // current value is the one copied.
                    Clipboard.SetText(RegisterCode);
                    MessageBox.Show("复制注册序列号到剪贴板成功，可以粘贴给管理员，以获取软件注册码!", "复制注册序列号提醒", MessageBoxButton.OK, MessageBoxImage.Information);
                });
            }
        }
    }
}
