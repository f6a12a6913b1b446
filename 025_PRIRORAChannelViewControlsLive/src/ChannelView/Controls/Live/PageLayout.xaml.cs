/*
 * Turns gestures on a rotary encoder into messages on the function view model taken from
 * DataContext. When DataContext is not that view model, the gestures do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.WpfCustomControls;

namespace ChannelView.Controls.Live
{
    /// <summary>
    /// A function control view containing switches, labels and a rotary encoder.
    /// </summary>
    internal partial class PageLayout : UserControl
    {
        public PageLayout()
        {
            InitializeComponent();
        }

        private void OnEncoderDoubleClick(object sender, RoutedEventArgs e)
        {
            var fs = DataContext as ChannelStripFunctionViewModel;

            if (fs != null)
            {
                // A double-click sends the function switch a complete pre-press, press and release
                // sequence in one go.
                fs.FunctionSwitch.SendPrePress();
                fs.FunctionSwitch.SendPress();
                fs.FunctionSwitch.SendRelease();
            }
        }

        private void OnEncoderIsPressedChanged(object sender, PressEventArgs e)
        {
            var fs = DataContext as ChannelStripFunctionViewModel;

            if (fs != null)
            {
                // Pressing the encoder both presses the function and reports the knob as touched,
                // and releasing it ends both; no pre-press is sent on release.
                if (e.PressState)
                {
                    fs.FunctionPress.SendPrePress();
                    fs.FunctionPress.SendPress();
                    fs.FunctionKnob.SendTouchOn();
                }
                else
                {
                    fs.FunctionPress.SendRelease();
                    fs.FunctionKnob.SendTouchOff();
                }
            }
        }
    }
}
