/*
 * Forwards encoder input from this control to the ChannelStripFunctionViewModel in its
 * DataContext: a double-click sends a whole pre-press, press and release sequence on
 * FunctionSwitch, while press-state changes drive FunctionPress, with pre-press and press on the
 * way down and release on the way up.
 */
using System.Windows;
using System.Windows.Controls;

using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.WpfCustomControls;

namespace ChannelView.Controls.Live {
    /// <summary>
    /// Interaction logic for FunctionPanel.xaml
    /// </summary>
    internal partial class SymbolLayout: UserControl {
        public SymbolLayout() {
            InitializeComponent();
        }

        private void OnEncoderDoubleClick(object sender, RoutedEventArgs e) {
            // Input that arrives while DataContext is null or of another type is ignored.
            if (DataContext is ChannelStripFunctionViewModel vm) {
                vm.FunctionSwitch.SendPrePress();
                vm.FunctionSwitch.SendPress();
                vm.FunctionSwitch.SendRelease();
            }
        }

        private void OnEncoderIsPressedChanged(object sender, PressEventArgs e) {
            if (DataContext is ChannelStripFunctionViewModel vm) {
                if (e.PressState) {
                    vm.FunctionPress.SendPrePress();
                    vm.FunctionPress.SendPress();
                } else {
                    vm.FunctionPress.SendRelease();
                }
            }
        }
    }
}
