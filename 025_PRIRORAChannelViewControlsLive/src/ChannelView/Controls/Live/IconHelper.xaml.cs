/*
 * Relays encoder gestures from the XAML to the bound ChannelStripFunctionViewModel: a double click
 * sends a complete pre-press, press and release sequence on FunctionSwitch, while press-state
 * changes drive FunctionPress across two separate events.
 */
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.WpfCustomControls;
using System.Windows;
using System.Windows.Controls;

namespace ChannelView.Controls.Live
{
    /// <summary>
    /// Interaction logic for IconHelper.xaml
    /// </summary>
    internal partial class IconHelper : UserControl
    {
        public IconHelper()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The event is ignored when DataContext is not a ChannelStripFunctionViewModel, including
        /// while it is null.
        /// </summary>
        void OnEncoderDoubleClick(object sender, RoutedEventArgs e)
        {
            if (DataContext is ChannelStripFunctionViewModel d)
            {
                d.FunctionSwitch.SendPrePress();
                d.FunctionSwitch.SendPress();
                d.FunctionSwitch.SendRelease();
            }
        }

        void OnEncoderIsPressedChanged(object sender, PressEventArgs e)
        {
            if (DataContext is ChannelStripFunctionViewModel d)
            {
                // Pressing sends pre-press then press; a later release event sends only release,
                // so one hold spans both calls.
                if (e.PressState)
                {
                    d.FunctionPress.SendPrePress();
                    d.FunctionPress.SendPress();
                }
                else
                {
                    d.FunctionPress.SendRelease();
                }
            }
        }
    }
}
