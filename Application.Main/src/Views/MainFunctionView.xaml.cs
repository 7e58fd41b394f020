using System.Windows.Controls;

namespace Application.Main.Views
{
    public partial class MainFunctionView : UserControl
    {
        public MainFunctionView()
        {
            // Builds the control from its XAML, so code that touches content must follow.
            InitializeComponent();
            // The view model's Loaded command takes the view itself.
            Loaded += (_, _) => (DataContext as ViewModels.MainFunctionViewModel)?.LoadedEventCommand.Execute(this);
        }
    }
}
