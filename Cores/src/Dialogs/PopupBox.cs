using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Cores.Dialogs
{
    /// <summary>
    /// 不阻塞的提示框：显示消息，数秒后自行关闭。
    /// </summary>
    public static class PopupBox
    {
        public static void Show(string message, Window? owner = null, int seconds = 2)
        {
            System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
            {
                var window = new Window
                {
                    Content = new TextBlock { Text = message, Margin = new Thickness(24, 12, 24, 12), FontSize = 16, Foreground = Brushes.White, TextWrapping = TextWrapping.Wrap },
                    Background = new SolidColorBrush(Color.FromArgb(0xDD, 0x30, 0x30, 0x30)),
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    ResizeMode = ResizeMode.NoResize,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ShowInTaskbar = false,
                    Topmost = true,
                    Owner = owner ?? System.Windows.Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Math.Max(seconds, 1)) };
                timer.Tick += (_, _) => { timer.Stop(); window.Close(); };
                window.Show();
                timer.Start();
            });
        }
    }
}
