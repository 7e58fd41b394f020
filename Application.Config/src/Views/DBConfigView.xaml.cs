/*
 * Code-behind that only loads the XAML markup of this user control.
 */
using System.Windows.Controls;

namespace Application.Config.Views;
/// <summary>
/// DBConfigView.xaml 的交互逻辑
/// </summary>
public partial class DBConfigView : UserControl
{
    public DBConfigView()
    {
        InitializeComponent();
    }
}
