/*
 * Holds one open tab. Header is the text on screen; HeaderChinese is the fixed lookup key used to
 * find the tab again and to translate Header afresh. Every setter returns early when the value is
 * unchanged, so PropertyChanged fires only on a real change. Strings are compared ordinally, and
 * the object and command properties with Equals, which is reference equality unless the stored
 * type overrides it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Input;

namespace Application.Main.Models
{
    public class PageItemModel:ObservableObject
    {
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }

        public string Header
        {
            get => _header;
            set
            {
                if (string.Equals(_header, value, System.StringComparison.Ordinal))
                    return;
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public object PageView
        {
            get => _pageView;
            set
            {
                if (Equals(_pageView, value))
                    return;
                _pageView = value;
                OnPropertyChanged(nameof(PageView));
            }
        }

        /// <summary>
        /// Keep this as the untranslated key. Duplicate checks and language switches look tabs up
        /// by it, because Header changes with the language.
        /// </summary>
        public string HeaderChinese
        {
            get => _headerChinese;
            set
            {
                if (string.Equals(_headerChinese, value, System.StringComparison.Ordinal))
                    return;
                _headerChinese = value;
                OnPropertyChanged(nameof(HeaderChinese));
            }
        }

        /// <summary>
        /// When false, the close command leaves the tab in place, because the view model's close
        /// handler checks this flag before it removes anything.
        /// </summary>
        public bool IsClosable
        {
            get => _isClosable;
            set
            {
                if (_isClosable == value)
                    return;
                _isClosable = value;
                OnPropertyChanged(nameof(IsClosable));
            }
        }

        /// <summary>
        /// The view model sets this to a command that passes the tab back to its close handler.
        /// </summary>
        public ICommand CloseTabCommand
        {
            get => _closeTabCommand;
            set
            {
                if (Equals(_closeTabCommand, value))
                    return;
                _closeTabCommand = value;
                OnPropertyChanged(nameof(CloseTabCommand));
            }
        }

        private bool _isSelected;
        private string _header;
        private object _pageView;
        private string _headerChinese;
        private bool _isClosable;
        private ICommand _closeTabCommand;
    }
}
