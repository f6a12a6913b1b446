/*
 * Mirrors whether a snapshot recall is in progress into RequestedState for global transmit
 * buffering. Each SnapshotIsBeingRecalledChanged event copies the reporter's flag, and
 * RequestedStateChanged fires only when the value actually changes.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.WelveZo.Device.TxBuffering;

namespace LiveAudioServer
{
    [Export(typeof(IRequestsGlobalRenraTroTxBuffering))]
    internal sealed class FunctionCollectionBuilderType : IRequestsGlobalRenraTroTxBuffering
    {
        /// <summary>
        /// Starts false and stays false until the reporter's first change event, because the
        /// constructor does not read the current flag.
        /// </summary>
        private bool parentName;

        [ImportingConstructor]
        private FunctionCollectionBuilderType(SnapshotRecallStateReporter parentName)
        {
            parentName.SnapshotIsBeingRecalledChanged += AllocateTemplate;
        }

        public bool RequestedState
        {
            get { return parentName; }
            private set
            {
                if (parentName == value) {
                    return;
                }

                parentName = value;
                SearchDevice();
            }
        }

        public event EventHandler RequestedStateChanged;

        private void SearchDevice()
        {
            EventHandler eventHandler = RequestedStateChanged;
            if (eventHandler != null) {
                eventHandler(this, EventArgs.Empty);
            }
        }

        private void AllocateTemplate(object parentName, EventArgs lastSyncObject)
        {
            // The sender is cast to the reporter type, so the event must come from a
            // SnapshotRecallStateReporter.
            RequestedState = ((SnapshotRecallStateReporter)parentName).SnapshotIsBeingRecalled;
        }
    }
}
