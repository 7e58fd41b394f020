/*
 * Gives an input dialog two commands: confirm reads the text of a TextBox passed as the command
 * parameter and closes with OK, handing back that text under the "InputTxt" key. Close, or
 * confirming with no text, closes with No and no parameters.
 */
using Cores.Ioc;
using CommunityToolkit.Mvvm.Input;
using Prism.Commands;
using Prism.Services.Dialogs;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cores.Dialogs.ViewModels
{
    public class InputMessageViewModel : DialogViewModelBase
    {
        private ICommand _confirmCommand;
        public ICommand ConfirmCommand
        {
            get { return _confirmCommand; }
            set
            {
                if (Equals(_confirmCommand, value))
                {
                    return;
                }

                _confirmCommand = value;
                OnPropertyChanged(nameof(ConfirmCommand));
            }
        }

        private ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get { return _closeCommand; }
            set
            {
                if (Equals(_closeCommand, value))
                {
                    return;
                }

                _closeCommand = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        public InputMessageViewModel()
        {
            // A null TextBox and an empty string both leave txt null or empty, so either one ends
            // the dialog as No rather than OK.
            ConfirmCommand = new DelegateCommand<TextBox>(tb =>
            {
                var txt = tb?.Text;
                if (string.IsNullOrEmpty(txt))
                {
                    CloseDialog(ButtonResult.No, null);
                    return;
                }
                // Callers read the entered text back from the result parameters under this exact
                // key.
                IDialogParameters param = new DialogParameters();
                param.Add("InputTxt", txt);
                CloseDialog(ButtonResult.OK, param);
            });

            CloseCommand = new DelegateCommand(() =>
            {
                CloseDialog(ButtonResult.No, null);
            });
        }
    }
}
