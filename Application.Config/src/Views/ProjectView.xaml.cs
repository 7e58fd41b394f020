/*
 * Code-behind for the project dialog; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Application.Config.Views;
/// <summary>
/// ProjectView.xaml 的交互逻辑
/// </summary>
public partial class ProjectView : UserControl
{
    public ProjectView()
    {
        InitializeComponent();
    }
}
