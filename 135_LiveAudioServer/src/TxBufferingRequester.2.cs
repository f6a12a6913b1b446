/*
 * Requests global transmit buffering exactly while a snapshot is being recalled. It mirrors the
 * reporter's SnapshotIsBeingRecalled into RequestedState. RequestedStateChanged is raised only
 * when that value actually flips. RequestedState starts false until the reporter first signals a
 * change.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Device.TxBuffering;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace LiveAudioServer {
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class TxBufferingRequester :
        IRequestsGlobalRenraTroTxBuffering {
        [ImportingConstructor]
        private TxBufferingRequester(
            SnapshotRecallStateReporter recallContext) {
            recallContext.SnapshotIsBeingRecalledChanged +=
                OnSnapshotIsBeingRecalledChanged;
        }

        private bool _requestedState;

        public bool RequestedState {
            get { return _requestedState; }
            // The equality guard means repeated notifications with the same value raise no event.
            private set {
                if (_requestedState == value)
                    return;

                _requestedState = value;
                OnRequestedStateChanged();
            }
        }

        public event EventHandler RequestedStateChanged;

        private void OnRequestedStateChanged() {
            var handler = RequestedStateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void OnSnapshotIsBeingRecalledChanged(
            object sender, EventArgs e) {
            // The sender must be a SnapshotRecallStateReporter, because the state is read from it
            // and not from the event arguments.
            RequestedState =
                ((SnapshotRecallStateReporter)sender).
                    SnapshotIsBeingRecalled;
        }
    }
}
