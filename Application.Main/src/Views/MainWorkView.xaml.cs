using System.Windows;
using System.Windows.Controls;

namespace Application.Main.Views
{
    public partial class MainWorkView : UserControl
    {
        public MainWorkView()
        {
            // tabControl stays null until InitializeComponent has loaded the XAML.
            InitializeComponent();
            // The view model's Loaded command takes the view itself.
            Loaded += (_, _) => (DataContext as ViewModels.MainWorkViewModel)?.LoadedEventCommand.Execute(this);
        }
    }
}
