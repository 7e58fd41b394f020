using System.Windows.Controls;

namespace Application.Mes.Views
{
    /// <summary>
    /// 条码绑定记录页，由菜单打开
    /// </summary>
    public partial class MesBarcodeRecordView : UserControl
    {
        public MesBarcodeRecordView()
        {
            InitializeComponent();
        }
    }
}
