using System.Windows;
using Application.Share.Events;
using Prism.Events;

namespace Application.Views
{
    /// <summary>
    /// The shell: MainRegion holds the main work view, which draws its own title bar, minimise and close buttons.
    /// </summary>
    public partial class MainView : Window
    {
        public MainView(IEventAggregator ea)
        {
            InitializeComponent();
            ea.GetEvent<MiniViewEvent>().Subscribe(() => WindowState = WindowState.Minimized);
        }
    }
}
