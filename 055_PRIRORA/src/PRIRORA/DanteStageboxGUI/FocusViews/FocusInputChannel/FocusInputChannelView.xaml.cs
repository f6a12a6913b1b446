/*
 * When the left mouse button is released over a PriroraButton whose data context has a gain, stops
 * that gain's input processing if it is running. Every other case returns without acting, and the
 * event is not marked handled.
 */
using System.Windows;
using System.Windows.Input;
using PRIRORA.BaseViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Core.Models;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusInputChannel {
    public partial class FocusInputChannelView : SelectionContentControl {
        private void FocIpChanView_PreviewOnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            if (!(e.Source is PriroraButton priroraButton)) return;

            if (!(priroraButton.DataContext is IHasGain channelVm)) return;

            // Guards the property reads below, so a gain context without a value view model is
            // ignored.
            if (channelVm.RealValVm == null) return;

            if (channelVm.RealValVm.IsProcessingInput.Equals(true)) {
                channelVm.RealValVm.StopProcessingInput();
            }
        }

        public FocusInputChannelView() {
            InitializeComponent();
        }
    }
}
