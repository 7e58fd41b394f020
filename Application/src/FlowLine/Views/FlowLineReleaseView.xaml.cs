/*
 * Code-behind for a WPF user control declared in XAML.
 */
using System.Windows.Controls;

namespace Application.FlowLine.Views
{
    /// <summary>
    /// FlowLineReleaseView.xaml 的交互逻辑
    /// </summary>
    public partial class FlowLineReleaseView : UserControl
    {
        public FlowLineReleaseView()
        {
            // Builds the control's content from its XAML markup.
            InitializeComponent();
        }
    }
}
