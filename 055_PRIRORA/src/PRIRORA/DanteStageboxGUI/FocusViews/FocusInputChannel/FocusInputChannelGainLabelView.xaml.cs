/*
 * Sends typed gain values to the server. On each preview text input from a PriroraTextBox, the
 * handler queues work on the dispatcher at Background priority. That work parses the box's current
 * text and, if the control's data context has a gain, requests that value on the server. Input
 * from any other element queues nothing, and the event is not marked handled, so typing goes on
 * normally.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Core.Interaction;
using PRIRORA.UIFramework.Core.Models;
using PRIRORA.WpfCustomControls;

namespace PRIRORA.DanteStageboxGUI.FocusViews.FocusInputChannel {
    public partial class FocusInputChannelGainLabelView : UserControl {
        public FocusInputChannelGainLabelView() {
            InitializeComponent();
        }

        private void FocusInputChannel_OnPreviewTextInput(object sender, TextCompositionEventArgs e) {
            double value = 0;
            if (e.OriginalSource is PriroraTextBox priroraTextBox) {
                // Unparseable text sends nothing; parsing follows the current culture's number
                // format.
                // The text is read once the typed character has been applied to the box.
                Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => {
                    // Example: typing "-" into an empty box leaves "-", which fails to parse and
                    // sends nothing; typing "3" next gives "-3", which sends -3.
                    if (double.TryParse(priroraTextBox.Text, out value)) {
                        // The data context is read when the queued work runs, not at the keypress,
                        // and a null CurrentGain skips the request.
                        if (this.DataContext is IHasGain gainDataContext) {
                            gainDataContext.CurrentGain?.RealValueViewModel.RequestSetInServer(value);
                        }
                    }
                }));
            }
        }
    }
}
