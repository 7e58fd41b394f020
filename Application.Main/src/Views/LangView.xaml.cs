using System.Windows;
using System.Windows.Controls;

namespace Application.Main.Views
{
    public partial class LangView : UserControl
    {
        public LangView()
        {
            // The CN and US radio buttons stay null until InitializeComponent runs.
            InitializeComponent();
            // The view model's Loaded command takes the view itself.
            Loaded += (_, _) => (DataContext as ViewModels.LangViewModel)?.LoadedEventCommand.Execute(this);
        }
    }
}
