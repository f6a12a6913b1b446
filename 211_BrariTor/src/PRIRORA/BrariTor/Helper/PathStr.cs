#region

using System.Collections.ObjectModel;
using System.Windows;
using PRIRORA.ViewModel.Helper;

#endregion

namespace PRIRORA.BrariTor.Helper {

    /// <summary>
    /// Derives from DependencyObject so the rule's inputs can be supplied by data binding.
    /// </summary>
    public class PathStr : DependencyObject {

        // Using a DependencyProperty as the backing store for InputPathStr.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InputPathStrProperty = DependencyProperty.Register(
            "InputPathStr", typeof (DisplayDirItem), typeof (PathStr));

        // Using a DependencyProperty as the backing store for BrowserSourceList.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BrowserSourceListProperty =
            DependencyProperty.Register(
                "BrowserSourceList", typeof (ObservableCollection<DisplayDirItem>), typeof (PathStr));

        /// <summary>
        /// Registered without a default, so this starts null, and the rule fails every name until
        /// it is set.
        /// </summary>
        public DisplayDirItem InputPathStr {
            get { return (DisplayDirItem) GetValue(InputPathStrProperty); }
            set { SetValue(InputPathStrProperty, value); }
        }

        /// <summary>
        /// While this is null, the rule skips the duplicate-name check.
        /// </summary>
        public ObservableCollection<DisplayDirItem> BrowserSourceList {
            get { return (ObservableCollection<DisplayDirItem>) GetValue(BrowserSourceListProperty); }
            set { SetValue(BrowserSourceListProperty, value); }
        }
    }

}
