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
        }
    }
}
