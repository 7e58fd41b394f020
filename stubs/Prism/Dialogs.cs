// Stand-in for the Prism library, written from the repo's callers: the dialog service
// (Prism.Services.Dialogs) showing a registered view in a modal window, with IDialogAware.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;

namespace Prism.Services.Dialogs
{
    /// <summary>
    /// Only four members are defined here, numbered from 0, so No is 3; in Prism the enum also has
    /// Abort, Retry, Ignore and Yes, and No is 7.
    /// </summary>
    public enum ButtonResult
    {
        None,
        OK,
        Cancel,
        No,
    }

    public interface IDialogParameters
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        T GetValue<T>(string key);
    }

    public class DialogParameters : IDialogParameters, IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _values = new();

        public void Add(string key, object value) => _values[key] = value;

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        /// <summary>The value under the key, converted to T; default(T) when the key is missing or null.</summary>
        public T GetValue<T>(string key)
        {
            if (!_values.TryGetValue(key, out var value) || value == null) return default!;
            if (value is T typed) return typed;
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
                return (T)(value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value));
            return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IDialogResult
    {
        ButtonResult Result { get; }
        IDialogParameters Parameters { get; }
    }

    public class DialogResult : IDialogResult
    {
        public DialogResult(ButtonResult result, IDialogParameters? parameters = null)
        {
            Result = result;
            Parameters = parameters ?? new DialogParameters();
        }

        public ButtonResult Result { get; }
        public IDialogParameters Parameters { get; }
    }

    public interface IDialogAware
    {
        string Title { get; }
        event Action<IDialogResult> RequestClose;
        bool CanCloseDialog();
        void OnDialogClosed();
        void OnDialogOpened(IDialogParameters parameters);
    }

    public interface IDialogService
    {
        void ShowDialog(string name, IDialogParameters? parameters, Action<IDialogResult> callback);
    }

    public class DialogService : IDialogService
    {
        private readonly IContainerProvider _container;

        public DialogService(IContainerProvider container) => _container = container;

        /// <summary>Shows the view registered under the name in a modal window; returns when it is closed.</summary>
        public void ShowDialog(string name, IDialogParameters? parameters, Action<IDialogResult> callback)
        {
            if (!ViewRegistry.Dialogs.TryGetValue(name, out var viewType))
                throw new InvalidOperationException($"No dialog is registered under the name '{name}'.");
            var view = (FrameworkElement)_container.Resolve(viewType);
            if (view.DataContext == null) ViewModelLocator.Wire(view);
            var aware = view.DataContext as IDialogAware
                ?? throw new InvalidOperationException($"The view model of dialog '{name}' does not implement IDialogAware.");

            // This builds a plain Window with fixed settings. Prism instead resolves its
            // registered dialog window and applies the view's Dialog.WindowStyle.
            var window = new Window
            {
                Content = view,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                ShowInTaskbar = false,
            };
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            if (owner != null && owner != window && owner.IsLoaded) window.Owner = owner;
            else window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            window.SetBinding(Window.TitleProperty, new Binding(nameof(IDialogAware.Title)) { Source = aware });

            IDialogResult? result = null;
            Action<IDialogResult> requestClose = r =>
            {
                result = r;
                window.Close();
            };
            CancelEventHandler closing = (_, e) =>
            {
                e.Cancel = !aware.CanCloseDialog();
                if (e.Cancel) result = null;
            };
            aware.RequestClose += requestClose;
            window.Closing += closing;
            window.Closed += (_, _) =>
            {
                aware.RequestClose -= requestClose;
                window.Closing -= closing;
                aware.OnDialogClosed();
                window.Content = null;
                callback?.Invoke(result ?? new DialogResult(ButtonResult.None));
            };

            aware.OnDialogOpened(parameters ?? new DialogParameters());
            window.ShowDialog();
        }
    }
}
