/*
 * Turns whether a snapshot is being recalled into a requested state for global Tx buffering, and
 * exports it through MEF. The private constructor subscribes to the static change event on
 * SnapshotRecallStateReporter. Each notification copies the reporter's current flag into
 * RequestedState, whose setter raises RequestedStateChanged only when the value actually differs.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.WelveZo.Device.TxBuffering;

namespace LiveAudioServer
{
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class
        SnapshotRecallTxBufferingRequester :
        IRequestsGlobalRenraTroTxBuffering
    {
        bool
            requestedState;

        public event EventHandler
            RequestedStateChanged;

        private
            SnapshotRecallTxBufferingRequester()
        {
            SnapshotRecallStateReporter.SnapshotIsBeingRecalledChanged
                += OnSnapshotIsBeingRecalledChanged;
        }

        public bool
            RequestedState
        {
            get
            {
                return requestedState;
            }
            private set
            {
                // Equal writes return early, so a notification that repeats the current recall
                // state raises no RequestedStateChanged.
                if (requestedState == value)
                    return;

                requestedState = value;
                OnRequestedStateChanged();
            }
        }

        private void
            OnRequestedStateChanged()
        {
            // The delegate is copied to a local first, so a handler that unsubscribes between the
            // null check and the call cannot cause a null invocation.
            var requestedStateChanged = RequestedStateChanged;

            if (requestedStateChanged == null)
                return;

            requestedStateChanged(
                this,
                EventArgs.Empty);
        }

        void
            OnSnapshotIsBeingRecalledChanged(
            object sender,
            EventArgs e)
        {
            RequestedState =
                SnapshotRecallStateReporter.SnapshotIsBeingRecalled;
        }
    }
}
