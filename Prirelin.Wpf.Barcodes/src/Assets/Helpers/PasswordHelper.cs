/*
 * Lets a PasswordBox's text take part in binding through two attached properties: setting Attach
 * subscribes to the box's PasswordChanged, and Password carries the text both ways. Typing runs
 * the handler, which writes the new text into Password. The change callback then copies Password
 * into the box, except while the shared _isUpdateing flag marks the write as coming from the box
 * itself.
 */
using System.Windows;
using System.Windows.Controls;

namespace Prirelin.Wpf.Barcodes.Assets.Helpers
{
    public class PasswordHelper
    {
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password",
            typeof(string), typeof(PasswordHelper),
            new FrameworkPropertyMetadata(string.Empty, OnPropertyChanged));

        public static readonly DependencyProperty AttachedProperty =
            DependencyProperty.RegisterAttached("Attach",
            typeof(bool), typeof(PasswordHelper), new FrameworkPropertyMetadata(false, OnAttached));

        /// <summary>
        /// Static, so one flag serves every attached box; it is true only during the handler's
        /// SetPassword call.
        /// </summary>
        static bool _isUpdateing = false;

        static void OnPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = d as PasswordBox;
            // Unsubscribing first means the callback's own write to Password fires no handler, and
            // the later += leaves exactly one subscription.
            passwordBox.PasswordChanged -= PasswordBox_PasswordChanged;
            if (!_isUpdateing)
            {
                passwordBox.Password = e.NewValue?.ToString() ?? string.Empty;
            }
            passwordBox.PasswordChanged += PasswordBox_PasswordChanged;
        }

        public static string GetPassword(DependencyObject d)
        {
            // If Password was never set, this returns the registered default, string.Empty.
            return d.GetValue(PasswordProperty).ToString();
        }

        public static void SetPassword(DependencyObject d, string value)
        {
            d.SetValue(PasswordProperty, value);
        }

        static void OnAttached(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PasswordBox).PasswordChanged += PasswordBox_PasswordChanged;
        }

        public static bool GetAttached(DependencyObject d)
        {
            return (bool)d.GetValue(AttachedProperty);
        }

        public static void SetAttached(DependencyObject d, bool value)
        {
            d.SetValue(AttachedProperty, value);
        }

        static void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            _isUpdateing = true;
            SetPassword(passwordBox, passwordBox.Password);
            _isUpdateing = false;
        }
    }
}
