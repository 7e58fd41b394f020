/*
 * Backs a help dialog that shows the machine's register code, registration expiry, company name,
 * version and update date. The constructor takes the code from LicenceHelper and asks the license
 * service whether a valid registration exists; only then is RegisterDate replaced. RegisterCommand
 * asks for a key, hands it to the license service and validates again to decide between success
 * and failure. CopyCodeCommand puts the register code on the clipboard.
 */
using System.Windows;
using Cores.Dialogs;
using Prism.Commands;
using Prism.Services.Dialogs;

namespace Application.Config.ViewModels;

using System.Windows.Input;
using Cores.Extensions;
using Cores.Ioc;
using Cores.Liscenses;
using CommunityToolkit.Mvvm.Input;

public class HelpViewModel : DialogViewModelBase
{
    /// <summary>
    /// Injected service used both in the constructor and inside RegisterCommand.
    /// </summary>
    private readonly ILicenseService _licenseService;

    private string _registerCode;

    public string RegisterCode
    {
        get => this._registerCode;
        set
        {
            if (string.Equals(this._registerCode, value, StringComparison.Ordinal))
            {
                return;
            }

            this._registerCode = value;
            // Notifying CopyCodeCommand makes bindings fetch a new command instance, which reads
            // the current code.
            this.OnPropertyChanged(nameof(CopyCodeCommand));
            this.OnPropertyChanged(nameof(RegisterCode));
        }
    }

    /// <summary>
    /// Placeholder text kept until a valid registration supplies a date.
    /// </summary>
    private string _registerDate = "未注册";

    public string RegisterDate
    {
        get => this._registerDate;
        set
        {
            if (string.Equals(this._registerDate, value, StringComparison.Ordinal))
            {
                return;
            }

            this._registerDate = value;
            this.OnPropertyChanged(nameof(RegisterDate));
        }
    }

    /// <summary>
    /// Replaced in the constructor by a LanguageManager lookup.
    /// </summary>
    private string _companyName = "lorravio";

    public string CompanyName
    {
        get => this._companyName;
        set
        {
            if (string.Equals(this._companyName, value, StringComparison.Ordinal))
            {
                return;
            }

            this._companyName = value;
            this.OnPropertyChanged(nameof(CompanyName));
        }
    }

    /// <summary>
    /// Fixed value that none of the shown code changes.
    /// </summary>
    private string _version = "V1.16.1";
    
    public string Version
    {
        get => this._version;
        set
        {
            if (string.Equals(this._version, value, StringComparison.Ordinal))
            {
                return;
            }

            this._version = value;
            this.OnPropertyChanged(nameof(Version));
        }
    }
    
    /// <summary>
    /// Fixed value that none of the shown code changes.
    /// </summary>
    private string _updateDate = "2025-04-08";
    
    public string UpdateDate
    {
        get => this._updateDate;
        set
        {
            if (string.Equals(this._updateDate, value, StringComparison.Ordinal))
            {
                return;
            }

            this._updateDate = value;
            this.OnPropertyChanged(nameof(UpdateDate));
        }
    }
    
    private ICommand _registerCommand;

    public HelpViewModel(ILicenseService licenseService)
    {
        this._licenseService = licenseService;
        this.RegisterCode = LicenceHelper.GetComputerInfoStr();
        // Only when IsValidProject is true is the date formatted with ToDateTimeString and shown.
        var date = this._licenseService.ValidateRegisterInfo();
        if (date.IsValidProject)
        {
            this.RegisterDate = date.Date.ToDateTimeString();
        }

        this.RegisterCommand = new RelayCommand(() =>
        {
            var input = new InputDialog("请输入注册码:", "", 100);
            // Nothing happens if the input dialog is cancelled or the answer is empty.
            if (input.ShowDialog() == true)
            {
                var answer = input.Answer;
                if (!string.IsNullOrEmpty(answer))
                {
                    try
                    {
                        // Success is judged by validating again afterwards, not by RegisterKeyInfo
                        // itself; any exception goes to the error message box.
                        this._licenseService.RegisterKeyInfo(answer);
                        var date = this._licenseService.ValidateRegisterInfo();
                        if (date.IsValidProject)
                        {
                            this.RegisterDate = date.Date.ToDateTimeString();
                            
                            System.Windows.MessageBox.Show("注册成功!", "注册提醒", MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("注册失败!", "注册提醒", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                    catch (Exception e)
                    {
                        System.Windows.MessageBox.Show($"注册失败出错:{e.Message}", "注册提醒", MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                }
            }
        });

        // A ProjectType of 1 picks one LanguageManager key, and any other value picks the other.
        this.CompanyName = PrismProvider.ProjectType == 1 
            ? PrismProvider.LanguageManager["lorravio"] 
            : PrismProvider.LanguageManager["calvenix"];
    }

    /// <summary>
    /// Assigned once in the constructor; the setter raises a change only for a different instance.
    /// </summary>
    public ICommand RegisterCommand
    {
        get => this._registerCommand;
        set
        {
            if (Equals(this._registerCommand, value))
            {
                return;
            }

            this._registerCommand = value;
            this.OnPropertyChanged(nameof(RegisterCommand));
        }
    }

    public ICommand CopyCodeCommand => new DelegateCommand(() =>
    {
        // Copies the current RegisterCode at the moment the command runs.
        System.Windows.Clipboard.SetDataObject(this.RegisterCode);
    });
}
