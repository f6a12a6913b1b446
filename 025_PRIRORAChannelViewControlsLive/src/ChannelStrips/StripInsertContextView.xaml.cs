/*
 * Exposes one StripRouting dependency property for the XAML to bind to; the constructor only loads
 * markup.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ViewModel.Channel;

namespace PRIRORA.ChannelView.Controls.Live.ChannelStrips
{
    public partial class StripInsertContextView : UserControl
    {
        /// <summary>
        /// Bindings and styles call SetValue directly and bypass the wrapper below, so logic added
        /// to its accessors would not run; the default is null.
        /// </summary>
        public static readonly DependencyProperty StripRoutingProperty =
                    DependencyProperty.Register("StripRouting", typeof(StripRouting), typeof(StripInsertContextView),
                    new PropertyMetadata(null));
        public StripRouting StripRouting
        {
            get { return (StripRouting)GetValue(StripRoutingProperty); }
            set { SetValue(StripRoutingProperty, value); }
        }

        public StripInsertContextView()
        {
            InitializeComponent();
        }
    }
}
