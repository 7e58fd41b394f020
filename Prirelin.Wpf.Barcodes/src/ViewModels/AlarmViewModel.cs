/*
 * Prism dialog view model for an alarm prompt with a title, a message and a text input that closes
 * with OK or No. OnDialogOpened replaces the default title and message with non-empty caller
 * values. ConfirmCommand receives the view's TextBox as its command parameter and returns the
 * entered text as a result parameter. CloseCommand always closes with No. The properties raise
 * change notifications only when their value actually changes.
 */
using Cores.Ioc;
using Prism.Commands;
using Prism.Services.Dialogs;
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace Prirelin.Wpf.Barcodes.ViewModels
{
    public class AlarmViewModel : DialogViewModelBase
    {
        public AlarmViewModel() {
            // The view must pass the TextBox itself as the command parameter; a null TextBox
            // yields null text and is handled as empty input.
            this.ConfirmCommand = new DelegateCommand<TextBox>((tb) => {
                var input = tb?.Text;
                // Empty input closes with No and no parameters, the same result CloseCommand
                // gives, so the caller cannot tell the two apart.
                if (string.IsNullOrEmpty(input) ) {
                    this.CloseDialog(ButtonResult.No, null);
                    return;
                }

                IDialogParameters p = new DialogParameters();
                // The caller reads the typed text from the result under the key "InputTxt".
                p.Add("InputTxt", input);
                this.CloseDialog(ButtonResult.OK, p);
            });

            this.CloseCommand = new DelegateCommand(() => {
                this.CloseDialog(ButtonResult.No, null);
            });

            this.Title = "组件校验出错提醒";
        }

        private string _Title;
        public override string Title
        {
            get => _Title;
            set
            {
                // The ordinal comparison skips the notification for an identical value, but a
                // change in letter case still counts as a change.
                if (string.Equals(_Title, value, StringComparison.Ordinal))
                {
                    return;
                }

                _Title = value;
                this.OnPropertyChanged(nameof(Title));
            }
        }

        public override void OnDialogOpened(IDialogParameters parameters)
        {
            // An empty or null title keeps the one set in the constructor.
            var title = parameters.GetValue<string>("title");
            if (!string.IsNullOrEmpty(title))
            {
                this.Title = title;
            }

            var alarmMsg = parameters.GetValue<string>("alarmMsg");
            // Likewise, an empty message keeps the default text set on the field below.
            if (!string.IsNullOrEmpty(alarmMsg))
            {
                this.AlarmMsg = alarmMsg;
            }
        }

        private string _AlarmMsg = "当前组件校验出错， 点击确认后，关闭提示音!";
        public string AlarmMsg
        {
            get => _AlarmMsg;
            set
            {
                if (string.Equals(_AlarmMsg, value, StringComparison.Ordinal))
                {
                    return;
                }

                _AlarmMsg = value;
                this.OnPropertyChanged(nameof(AlarmMsg));
            }
        }
      
        private ICommand _ConfirmCommand;
        public ICommand ConfirmCommand
        {
            get { return _ConfirmCommand; }
            set
            {
                if (Equals(_ConfirmCommand, value))
                {
                    return;
                }

                _ConfirmCommand = value;
                this.OnPropertyChanged(nameof(ConfirmCommand));
            }
        }

        private ICommand _CloseCommand;
        public ICommand CloseCommand
        {
            get { return _CloseCommand; }
            set
            {
                if (Equals(_CloseCommand, value))
                {
                    return;
                }

                _CloseCommand = value;
                this.OnPropertyChanged(nameof(CloseCommand));
            }
        }

    }
}
