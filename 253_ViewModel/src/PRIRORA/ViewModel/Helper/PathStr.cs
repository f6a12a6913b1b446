/*
 * Holds a selected DisplayDirItem and a list of DisplayDirItem values as WPF dependency
 * properties, so both can take part in data binding.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace PRIRORA.ViewModel.Helper
{
    public class PathStr : DependencyObject
    {
        public PathStr()
        {
        }

        /// <summary>
        /// Both properties are registered without metadata, so they default to null and have no
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty InputPathStrProperty = DependencyProperty.Register(
           "InputPathStr", typeof(DisplayDirItem), typeof(PathStr));

        public static readonly DependencyProperty BrowserSourceListProperty = DependencyProperty.Register(
           "BrowserSourceList", typeof(ObservableCollection<DisplayDirItem>), typeof(PathStr));

        /// <summary>
        /// Bindings and XAML set the value through the dependency property system directly, so
        /// logic added to these wrappers would be skipped.
        /// </summary>
        public DisplayDirItem InputPathStr
        {
            set { SetValue(InputPathStrProperty, value); }
            get { return (DisplayDirItem)GetValue(InputPathStrProperty); }
        }

        public ObservableCollection<DisplayDirItem> BrowserSourceList
        {
            set { SetValue(BrowserSourceListProperty, value); }
            get { return (ObservableCollection<DisplayDirItem>)GetValue(BrowserSourceListProperty); }
        }      
    }
}
