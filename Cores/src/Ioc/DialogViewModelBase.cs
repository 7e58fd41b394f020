/*
 * Base view model for Prism dialogs that gives them a notifying Title and IsValid and lets them
 * close by default. A button result plus optional parameters becomes a RequestClose call that the
 * dialog service listens for.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Prism.Services.Dialogs;
using System;

namespace Cores.Ioc
{
    public class DialogViewModelBase : ObservableObject, IDialogAware
    {

        private string _title = "对话框标题";
        public virtual string Title
        {
            get => _title;
            set
            {
                if (string.Equals(_title, value, StringComparison.Ordinal))
                {
                    return;
                }
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }
        public event Action<IDialogResult>? RequestClose;

        /// <summary>
        /// Starts true, so a dialog counts as valid until a subclass sets it false.
        /// </summary>
        private bool _isValid = true;


        /// <summary>
        /// 验证合法性
        /// </summary>
        public bool IsValid
        {
            get => _isValid;
            set
            {
                if (_isValid == value) return;
                _isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }
        public virtual bool CanCloseDialog()
        {
            return true;
        }

        public virtual void OnDialogClosed()
        {
        }

        public virtual void OnDialogOpened(IDialogParameters parameters)
        {
            // Reads an optional "title" parameter; a null or empty value keeps the current title,
            // which starts as "对话框标题".
            var title = parameters.GetValue<string>("title");
            if (!string.IsNullOrEmpty(title))
            {
                Title = title;
            }
        }
        protected virtual void CloseDialog(ButtonResult buttonResult, IDialogParameters? dialogParameters = null)
        {
            // With no subscriber attached nothing happens, so the dialog stays open.
            RequestClose?.Invoke(new DialogResult(buttonResult, dialogParameters));
        }
    }
}
