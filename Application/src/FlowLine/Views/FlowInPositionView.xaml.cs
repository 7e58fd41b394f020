/*
 * Code-behind for a WPF user control whose layout lives in XAML.
 */
#region

using System.Windows.Controls;

#endregion

namespace Application.FlowLine.Views;

/// <summary>
///     FlowInPositionView.xaml 的交互逻辑
/// </summary>
public partial class FlowInPositionView : UserControl
{
    public FlowInPositionView()
    {
        // Loads the XAML-declared content and its named elements.
        InitializeComponent();
    }
}
