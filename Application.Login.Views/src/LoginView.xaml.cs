/*
 * Code-behind for a WPF user control whose layout comes from XAML.
 */
using System.Windows.Controls;

namespace Application.Login.Views;

/// <summary>
/// LoginView.xaml 的互動邏輯
/// </summary>
public partial class LoginView : UserControl
{
    public LoginView()
    {
        // Builds the XAML-defined elements before the control is used.
        InitializeComponent();
    }


}
