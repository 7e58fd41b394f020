/*
 * Code-behind for the grading tray info dialog; it only loads its XAML.
 */
using System.Windows.Controls;

namespace Application.Config.Views;
/// <summary>
/// GradingTrayInfoView.xaml 的交互逻辑
/// </summary>
public partial class GradingTrayInfoView : UserControl
{
    public GradingTrayInfoView()
    {
        InitializeComponent();
    }
}
