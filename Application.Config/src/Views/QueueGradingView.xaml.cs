/*
 * Code-behind for the queue grading view shown in QueueGradingRegion; it loads XAML.
 */
using System.Windows.Controls;

namespace Application.Config.Views;
/// <summary>
/// QueueGradingView.xaml 的交互逻辑
/// </summary>
public partial class QueueGradingView : UserControl
{
    public QueueGradingView()
    {
        InitializeComponent();
    }
}
