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
        }
    }
}
