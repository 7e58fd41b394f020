using System.Windows.Controls;


namespace Application.Images.Views
{
    /// <summary>
    /// CameraView.xaml 的交互逻辑
    /// </summary>
    public partial class CameraView : UserControl
    {
        public CameraView()
        {
            // Loads CameraView.xaml, whose grid starts empty, so the control draws nothing.
            InitializeComponent();
        }
    }
}
