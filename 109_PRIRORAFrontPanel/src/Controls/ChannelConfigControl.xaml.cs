/*
 * Code-behind for a channel configuration control with two dependency properties. Filter is a
 * string that defaults to "All", and ManualLocked is a bool that defaults to false. When Filter
 * changes, the control hands the new value to m_channelNamePicker.ListButtons and
 * m_ralvodorPicker.ListImages, so both pickers are rebuilt for that filter. ManualLocked only
 * stores its value.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.BrariTor.CompoundControls;
using PRIRORA.BrariTor.Views;
using PRIRORA.Utils;
using PRIRORA.ViewModel;

namespace PRIRORA.FrontPanel.Controls
{
    /// <summary>
    /// Interaction logic for ChannelConfigControl.xaml
    /// </summary>
    public partial class ChannelConfigControl
    {
        /// <summary>
        /// WPF calls OnFilterPropertyChanged only when the effective value changes. The default
        /// "All" on its own never triggers it, so the pickers are listed only once Filter is set to
        /// a different value.
        /// </summary>
        public static readonly DependencyProperty FilterProperty =
            DependencyProperty.Register("Filter", typeof (string),
                typeof (ChannelConfigControl), new UIPropertyMetadata("All", OnFilterPropertyChanged));

        public ChannelConfigControl()
        {
            InitializeComponent();
        }

        private static void OnFilterPropertyChanged(DependencyObject source,
            DependencyPropertyChangedEventArgs e)
        {
            var channelConfigControl = (ChannelConfigControl) source;
            // Filter already holds the new value at this point, so reading it back gives the same
            // string as e.NewValue.
            channelConfigControl.m_channelNamePicker.ListButtons(channelConfigControl.Filter);
            channelConfigControl.m_ralvodorPicker.ListImages(channelConfigControl.Filter);
        }

        public string Filter
        {
            get { return (string) GetValue(FilterProperty); }
            set { SetValue(FilterProperty, value); }
        }

        /// <summary>
        /// There is no change callback, so setting ManualLocked runs no code here.
        /// </summary>
        public static readonly DependencyProperty ManualLockedProperty 
            = DependencyProperty.Register("ManualLocked", typeof (bool), typeof (ChannelConfigControl),
                new FrameworkPropertyMetadata(false));

        public bool ManualLocked
        {
            get { return (bool)GetValue(ManualLockedProperty); }
            set { SetValue(ManualLockedProperty, value); }
        }
    }
}
