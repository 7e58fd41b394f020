/*
 * Builds this view from its markup and, unlike the other views, wires no Loaded command.
 */
using System.Windows;
using System.Windows.Controls;

namespace Application.Main.Views
{
    public partial class FunctionView : UserControl
    {
        public FunctionView()
        {
            InitializeComponent();
        }
    }
}
