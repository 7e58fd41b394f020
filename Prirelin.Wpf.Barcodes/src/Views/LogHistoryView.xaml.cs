/*
 * Code-behind for a user control; the constructor only loads the layout defined in its XAML file.
 */
using Prism.Ioc;
using System.Windows;
using System.Windows.Controls;

namespace Prirelin.Wpf.Barcodes.Views
{
    /// <summary>
    /// LogHistoryView.xaml 的交互逻辑
    /// </summary>
    public partial class LogHistoryView : UserControl
    {
        public LogHistoryView()
        {
            InitializeComponent();
        }
    }
}
