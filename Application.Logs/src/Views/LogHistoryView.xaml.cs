/*
 * Code-behind for the history dialog view; it only loads the layout defined in XAML.
 */
using System.Windows.Controls;

namespace Application.Logs.Views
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
