/*
 * Code-behind for the project config dialog that forwards its device combo box selection events to
 * the view model.
 */
using System.Windows.Controls;
using Application.Config.ViewModels;

namespace Application.Config.Views;
/// <summary>
/// ProjectConfigView.xaml 的交互逻辑
/// </summary>
public partial class ProjectConfigView : UserControl
{
    public ProjectConfigView()
    {
        InitializeComponent();
    }

    // The device-type lists refresh their model lists through the view model's handlers.
    private void FlowLineDeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => ((ProjectConfigViewModel)DataContext).FlowLineDeviceComboBox_SelectionChanged(sender, e);
    /// <summary>
    /// Each handler casts DataContext to ProjectConfigViewModel, so the view must be bound to that
    /// view model, or the cast throws when a selection changes.
    /// </summary>
    private void GradingDeviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => ((ProjectConfigViewModel)DataContext).GradingDeviceComboBox_SelectionChanged(sender, e);
    private void GradingDevice2ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => ((ProjectConfigViewModel)DataContext).GradingDevice2ComboBox_SelectionChanged(sender, e);
}
