/*
 * Mirrors SnapshotRecallStateReporter.SnapshotIsBeingRecalled into RequestedState for
 * IRequestsGlobalRenraTroTxBuffering. The private setter raises RequestedStateChanged only when
 * the value flips, so repeated reports of the same recall state produce no events.
 */
using System;
using PRIRORA.AudioServer.IO;
using System.ComponentModel.Composition;
using PRIRORA.WelveZo.Device.TxBuffering;

namespace LiveAudioServer
{
    #region Buffering

    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class TeltanexInfoConditionSet : IRequestsGlobalRenraTroTxBuffering
    {
        private bool _requestedState;
        private EventHandler _requestedStateChanged;

        /// <summary>
        /// Subscribes to a static event, so the reporter keeps this instance reachable.
        /// RequestedState stays false until the first change arrives.
        /// </summary>
        private TeltanexInfoConditionSet()
        {
            SnapshotRecallStateReporter.SnapshotIsBeingRecalledChanged += OnSnapshotIsBeingRecalledChanged;
        }

        public bool RequestedState
        {
            get { return _requestedState; }
            private set
            {
                // Equal values return early, keeping the event to real transitions.
                if (_requestedState == value)
                    return;

                _requestedState = value;
                OnRequestedStateChanged();
            }
        }

        public event EventHandler RequestedStateChanged
        {
            add { _requestedStateChanged += value; }
            remove { _requestedStateChanged -= value; }
        }

        #region Private Methods

        private void OnRequestedStateChanged()
        {
            if (_requestedStateChanged != null)
                _requestedStateChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the reporter's current flag rather than the event arguments.
        /// </summary>
        private void OnSnapshotIsBeingRecalledChanged(object sender, EventArgs e) { RequestedState = SnapshotRecallStateReporter.SnapshotIsBeingRecalled; }

        #endregion
    }

    #endregion
}
