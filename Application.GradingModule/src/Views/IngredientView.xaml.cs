/*
 * Code-behind for a WPF user control defined in its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Application.GradingModule.Views
{
    public partial class IngredientView : UserControl
    {
        public IngredientView()
        {
            // Loads the XAML-defined content; the elements do not exist before this call.
            this.InitializeComponent();
        }
    }
}
