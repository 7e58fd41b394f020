/*
 * Holds one node of a two-level menu. Parents carry an icon and Children; leaves carry TargetView,
 * flags and OpenViewCommand. Title holds the parent's header, and IsClosable starts as true.
 */
using System.Collections.Generic;
using Application.Main.Converters;
using System.Windows.Input;

namespace Application.Main.Models
{
    public class MenuItemModel
    {
        public string Title;

        public MenuItemModel()
        {
            IsClosable = true;
        }
        public List<MenuItemModel> Children { get; set; } = new List<MenuItemModel>();
        public string IconCode { get; set; }
        public string Header { get; set; }
        public string HeaderChinese { get; set; }
        public string TargetView { get; set; } // View type
        public bool IsClosable { get; set; }
        public bool IsProject { get; set; }
        public ICommand OpenViewCommand { get; set; }  // Open item of left menu
    }
}
