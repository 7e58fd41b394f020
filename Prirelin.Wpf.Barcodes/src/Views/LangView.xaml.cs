using Cores.Languages;
using System.Windows;
using System.Windows.Controls;

namespace Prirelin.Wpf.Barcodes.Views
{
    /// <summary>
    /// LangView.xaml 的交互逻辑
    /// </summary>
    public partial class LangView : UserControl
    {
        /// <summary>
        /// Loads the XAML; once shown, hands itself to its view model, which hooks the CN and US buttons.
        /// </summary>
        public LangView()
        {
            InitializeComponent();
            Loaded += (_, _) => (DataContext as ViewModels.LangViewModel)?.LoadedEventCommand.Execute(this);
        }
    }
}
