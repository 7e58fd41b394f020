/*
 * Code-behind for a user control registered as a Prism dialog; it only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace Cores.Dialogs.Views
{
    /// <summary>
    /// InputMessageView.xaml 的交互逻辑
    /// </summary>
    public partial class InputMessageView : UserControl
    {
        public InputMessageView()
        {
            InitializeComponent();
        }
    }
}
