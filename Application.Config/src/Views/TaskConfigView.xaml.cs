/*
 * Code-behind that only loads the XAML markup of this user control.
 */
using System.Windows.Controls;

namespace Application.Config.Views;
/// <summary>
/// TaskConfigView.xaml 的交互逻辑
/// </summary>
public partial class TaskConfigView : UserControl
{
    public TaskConfigView()
    {
        InitializeComponent();
    }
}
