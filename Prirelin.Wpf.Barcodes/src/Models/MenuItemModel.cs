using System.Collections.Generic;
using System.Windows.Input;

namespace Prirelin.Wpf.Barcodes.Models
{
    public class MenuItemModel
    {
        /// <summary>
        /// New items can be closed unless IsClosable is set to false.
        /// </summary>
        public MenuItemModel()
        {
            IsClosable = true; // 默认值设为true
        }
        /// <summary>  
        /// 图标
        /// </summary>  
        public string IconCode { get; set; }
        /// <summary>  
        /// 菜单名  
        /// </summary>  
        public string Header { get; set; }
        /// <summary>  
        /// 子菜单集合  
        /// </summary>  
        public List<MenuItemModel> Children { get; set; } = new List<MenuItemModel>();
        /// <summary>  
        /// 视图名称  
        /// </summary>  
        public string TargetView { get; set; }

        /// <summary>  
        /// 标题  
        /// </summary>  
        public string Title;
        /// <summary>  
        /// 是否允许关闭  
        /// </summary>  
        public bool IsClosable { get; set; }

        /// <summary>  
        /// 打开视图命令  
        /// </summary>  
        public ICommand OpenViewCommand { get; set; }
    }
}
