/*
 * Hosts a WPF user control whose layout comes from XAML.
 */
using System.Windows.Controls;

namespace Prirelin.Wpf.Barcodes.Views
{
    public partial class ProjectConfigView : UserControl
    {
        public ProjectConfigView()
        {
            // Named XAML elements stay null until this runs.
            InitializeComponent();
        }
    }
}
