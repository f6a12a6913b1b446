using System.Windows;
using System.Windows.Controls;

using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.WpfCustomControls;

namespace ChannelView.Controls.Live
{
    /// <summary>
    /// Interaction logic for FunctionPanel.xaml
    /// </summary>
    internal partial class FunctionCollection : System.Windows.Controls.UserControl
    {
        public FunctionCollection()
        {
            InitializeComponent();
        }

        private void OnEncoderDoubleClick( object sender, RoutedEventArgs e )
        {
            // Fire the Pre-Press, Press and Release events when an Encoder is double-Clicked.
            var vm = this.DataContext as ChannelStripFunctionViewModel;
            // If the DataContext is null or of another type, the event is dropped and nothing is
            // sent.
            if( vm != null )
            {
                // PrePress must come before Press, which must come before Release.
                vm.FunctionSwitch.SendPrePress();
                vm.FunctionSwitch.SendPress();
                vm.FunctionSwitch.SendRelease();
            }
        }

        /// <summary>
        /// Pressing sends PrePress then Press on FunctionPress, and releasing sends only Release,
        /// so every press is answered by exactly one Release. This uses FunctionPress, while a
        /// double-click uses FunctionSwitch. The knob is touched while the encoder is pressed.
        /// </summary>
        private void OnEncoderIsPressedChanged( object sender, PressEventArgs e )
        {
            var vm = this.DataContext as ChannelStripFunctionViewModel;
            if( vm != null )
            {
                if( e.PressState )
                {
                    vm.FunctionPress.SendPrePress();
                    vm.FunctionPress.SendPress();
                    vm.FunctionKnob.SendTouchOn();
                }
                else
                {
                    vm.FunctionPress.SendRelease();
                    vm.FunctionKnob.SendTouchOff();
                }
            }
        }
    }
}
