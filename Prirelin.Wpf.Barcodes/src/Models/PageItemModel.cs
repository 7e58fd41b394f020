/*
 * Holds the state of one page item (selection, header text, content object, whether it can be
 * closed, and a close command) as observable properties. Each setter compares the new value with
 * the stored one and raises a change notification only when they differ, so listeners are not told
 * about assignments that change nothing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows.Input;

namespace Prirelin.Wpf.Barcodes.Models
{
    public class PageItemModel : ObservableObject
    {
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                // With no argument, OnPropertyChanged takes the calling property's name through
                // CallerMemberName, so the notification names IsSelected.
                OnPropertyChanged();
            }
        }
        public string Header
        {
            get { return _header; }
            set
            {
                // Ordinal comparison treats "Tab" and "tab" as different and notifies; two nulls
                // count as equal, so no notification is raised.
                if (String.Equals(_header, value, StringComparison.Ordinal))
                    return;
                _header = value;
                OnPropertyChanged();
            }
        }
        public object PageView
        {
            get { return _pageView; }
            set
            {
                // Object.Equals handles a null on either side; for two non-null values it uses the
                // stored object's own Equals, so a different instance that compares equal is not
                // stored.
                if (Object.Equals(_pageView, value))
                    return;
                _pageView = value;
                OnPropertyChanged();
            }
        }
        public bool IsClosable
        {
            get { return _isClosable; }
            set
            {
                if (_isClosable == value)
                    return;
                _isClosable = value;
                OnPropertyChanged();
            }
        }
        public ICommand CloseTabCommand
        {
            get { return _closeTabCommand; }
            set
            {
                if (Object.Equals(_closeTabCommand, value))
                    return;
                _closeTabCommand = value;
                OnPropertyChanged();
            }
        }

        private bool _isSelected;
        private string _header;
        private object _pageView;
        private bool _isClosable;
        private ICommand _closeTabCommand;
    }
}
