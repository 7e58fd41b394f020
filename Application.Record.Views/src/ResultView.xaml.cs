/*
 * WPF user control whose only logic is loading its XAML-defined layout.
 */
using System.Windows.Controls;

namespace Application.Record.Views;

/// <summary>
/// ResultView.xaml 的交互逻辑
/// </summary>
public partial class ResultView : UserControl
{
    public ResultView()
    {
        // Named XAML elements stay null until this call runs.
        InitializeComponent();
    }
}
