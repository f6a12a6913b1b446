/*
 * Holds a StripRouting object for its XAML to bind against; the constructor only loads the markup.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class InsertRoutesContextView : UserControl
    {
        /// <summary>
        /// Registered under the same name as the CLR wrapper so XAML bindings resolve it; defaults
        /// to null with no change callback.
        /// </summary>
        public static readonly DependencyProperty StripRoutingProperty =
                DependencyProperty.Register("StripRouting", typeof(StripRouting), typeof(InsertRoutesContextView),
                new PropertyMetadata(null));
        public StripRouting StripRouting
        {
            get { return (StripRouting)GetValue(StripRoutingProperty); }
            set { SetValue(StripRoutingProperty, value); }
        }

        public InsertRoutesContextView()
        {
            InitializeComponent();
        }
    }
}
