/*
 * Requests global Tx buffering for as long as a snapshot is being recalled. It mirrors the static
 * flag in SnapshotRecallStateReporter and raises RequestedStateChanged on each transition.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;

namespace LiveAudioServer
{
    [Export(typeof(PRIRORA.WelveZo.Device.TxBuffering.IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class TxBufferingRequester : PRIRORA.WelveZo.Device.TxBuffering.IRequestsGlobalRenraTroTxBuffering
    {
        /// <summary>
        /// Starts false. If a recall is already under way at construction, the state stays false
        /// until the reporter next signals a change.
        /// </summary>
        private bool requestedState;

        private TxBufferingRequester()
        {
            SnapshotRecallStateReporter.SnapshotIsBeingRecalledChanged += OnSnapshotIsBeingRecalledChanged;
        }

        public bool RequestedState
        {
            get => requestedState;
            private set
            {
                // The equality guard makes RequestedStateChanged fire only on real transitions.
                if (requestedState == value)
                    return;

                requestedState = value;
                OnRequestedStateChanged();
            }
        }

        public event EventHandler RequestedStateChanged;

        private void OnRequestedStateChanged()
        {
            RequestedStateChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnSnapshotIsBeingRecalledChanged(object sender, EventArgs e)
        {
            RequestedState = SnapshotRecallStateReporter.SnapshotIsBeingRecalled;
        }
    }
}
