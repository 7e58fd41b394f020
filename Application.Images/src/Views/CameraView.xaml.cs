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
            // Loads CameraView.xaml: the three cameras' states and times, bound to CameraViewModel.
            InitializeComponent();
        }
    }
}
