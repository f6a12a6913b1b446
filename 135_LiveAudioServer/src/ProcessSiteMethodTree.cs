using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.WelveZo.Device.TxBuffering;

namespace LiveAudioServer
{
    /// <summary>
    /// Not marked Shared, so each import may receive its own instance, each subscribing to the
    /// static recall event.
    /// </summary>
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class ProcessSiteMethodTree : IRequestsGlobalRenraTroTxBuffering
    {
        private bool _requestedState;
        private EventHandler _requestedStateChanged;

        private ProcessSiteMethodTree()
        {
            // The handler is attached to a static event and never removed, so the instance stays
            // alive for the process lifetime.
            SnapshotRecallStateReporter.SnapshotIsBeingRecalledChanged += SetTransmitBufferingFlag;
        }

        /// <summary>
        /// The requested state of the global transmit buffering flag, <c>true</c> to request that
        /// transmit buffering be enabled, <c>false</c>, to allow buffering to cease.
        /// </summary>
        /// <remarks>
        /// A consumer of this interface does not have to obey the most recent request, nor does it
        /// the request to be honored immediately.
        /// </remarks>
        public bool RequestedState
        {
            get { return _requestedState; }
            private set
            {
                // Raises the change event only on an actual transition, so repeated recall
                // notifications with the same state are silent.
                if (_requestedState == value) return;
                _requestedState = value;
                NotifyRequestedStateChanged();
            }
        }

        #region Event Source, RequestedStateChanged
        /// <summary>
        /// Fires to indicate a change in the requested state.
        /// </summary>
        public event EventHandler RequestedStateChanged
        {
            add { _requestedStateChanged += value; }
            remove { _requestedStateChanged -= value; }
        }

        private void NotifyRequestedStateChanged()
        {
            _requestedStateChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        private void SetTransmitBufferingFlag(object sender, EventArgs e)
        {
            // Buffering is requested for exactly as long as a snapshot recall is in progress and
            // released when it ends.
            RequestedState = SnapshotRecallStateReporter.SnapshotIsBeingRecalled;
        }
    }
}
