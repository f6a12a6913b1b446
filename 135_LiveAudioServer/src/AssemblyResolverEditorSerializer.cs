/*
 * Mirrors the snapshot-recall state as the requested global transmit-buffering state. The
 * constructor subscribes to SnapshotRecallStateReporter's change event, and each notification
 * copies SnapshotIsBeingRecalled into RequestedState, whose setter raises RequestedStateChanged
 * only on an actual change.
 */
using PRIRORA.AudioServer.IO;
using PRIRORA.WelveZo.Device.TxBuffering;
using System;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class AssemblyResolverEditorSerializer : IRequestsGlobalRenraTroTxBuffering
    {
        private bool mRequestedState;

        private AssemblyResolverEditorSerializer()
        {
            SnapshotRecallStateReporter.SnapshotIsBeingRecalledChanged += OnSnapshotIsBeingRecalledChanged;
        }

        #region IRequestsGlobalRenraTroTxBuffering members

        public bool RequestedState
        {
            get { return mRequestedState; }
            private set
            {
                // Repeated notifications with the same recall state stop here, so listeners see
                // only real transitions.
                if (mRequestedState == value)
                    return;

                mRequestedState = value;
                OnRequestedStateChanged();
            }
        }

        public event EventHandler RequestedStateChanged;

        #endregion

        #region privates

        private void OnRequestedStateChanged()
        {
            // Copying the delegate first keeps the null check and the invoke on the same delegate
            // even if a handler is removed between them.
            var handlers = RequestedStateChanged;
            if (handlers != null)
                handlers(this, EventArgs.Empty);
        }

        private void OnSnapshotIsBeingRecalledChanged(object sender, EventArgs e)
        {
            RequestedState = SnapshotRecallStateReporter.SnapshotIsBeingRecalled;
        }

        #endregion privates
    }
}
