/*
 * WPF user control that loads its XAML-defined layout on construction.
 */
using System.Windows.Controls;

namespace Application.Scanner.Views;

/// <summary>
/// ScannerView.xaml 的交互逻辑
/// </summary>
public partial class ScannerView : UserControl
{
    public ScannerView()
    {
        // Builds the controls declared in the XAML; without this call, the view stays empty.
        InitializeComponent();
    }
}
