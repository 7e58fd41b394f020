/*
 * Code-behind for the help dialog; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Application.Config.Views;
/// <summary>
/// HelpView.xaml 的交互逻辑
/// </summary>
public partial class HelpView : UserControl
{
    public HelpView()
    {
        InitializeComponent();
    }
}
