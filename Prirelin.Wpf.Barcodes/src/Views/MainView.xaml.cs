/*
 * Code-behind for the window that App.CreateShell resolves from the container as the shell; the
 * constructor only loads its XAML.
 */
using Cores.Languages;
using Prism.Events;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace Prirelin.Wpf.Barcodes.Views
{
    /// <summary>
    /// MainView.xaml 的交互逻辑
    /// </summary>
    public partial class MainView : Window
    {
        public MainView()
        {
            InitializeComponent();
        }
    }
}
