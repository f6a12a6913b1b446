/*
 * Mirrors the snapshot recall state into a TX buffering request. The reporter's
 * SnapshotIsBeingRecalledChanged handler copies SnapshotIsBeingRecalled into RequestedState, whose
 * setter raises RequestedStateChanged only on a real change. RequestedState starts false and is
 * not read from the reporter at construction, so it stays false until the first recall-state
 * event.
 */
namespace LiveAudioServer
{
    using PRIRORA.AudioServer.IO;
    using PRIRORA.WelveZo.Device.TxBuffering;
    using System;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Requests Dante TX buffering according to when snapshots are
    /// being recalled.
    /// </summary>
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    sealed class ResourceServiceConditionInfo : IRequestsGlobalRenraTroTxBuffering
    {
        [ImportingConstructor]
        private ResourceServiceConditionInfo(
            SnapshotRecallStateReporter reporter)
        {
            reporter.SnapshotIsBeingRecalledChanged +=
                this.OnSnapshotIsBeingRecalledChanged;
        }

        bool _requestedState;
        public bool RequestedState
        {
            get
            {
                return this._requestedState;
            }
            private set
            {
                // Equal values return early, so a repeated event with the same recall state raises
                // no notification.
                if (this._requestedState == value)
                    return;

                this._requestedState = value;
                this.OnRequestedStateChanged();
            }
        }

        public event EventHandler RequestedStateChanged;
        private void OnRequestedStateChanged()
        {
            var handler = this.RequestedStateChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void OnSnapshotIsBeingRecalledChanged(object sender, EventArgs e)
        {
            // The sender must be a SnapshotRecallStateReporter, or the cast throws.
            this.RequestedState = ((SnapshotRecallStateReporter)sender).SnapshotIsBeingRecalled;
        }
    }
}
