/*
 * Requests global transmit buffering while a snapshot is being recalled. It mirrors the static
 * recall state reporter's flag into RequestedState and raises RequestedStateChanged only when that
 * value actually flips.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.AudioServer.IO;
using PRIRORA.WelveZo.Device.TxBuffering;

namespace LiveAudioServer
    {
    [Export (typeof (IRequestsGlobalRenraTroTxBuffering))]
    sealed class PageStreamDirectoryManager : IRequestsGlobalRenraTroTxBuffering
        {
        private bool requestedState;

        private EventHandler requestedStateChanged;

        private PageStreamDirectoryManager()
            {
            SnapshotRecallStateReporter.SnapshotIsBeingRecalledChanged += this.HandleSnapshotRecallStateReporterSnapshotIsBeingRecalledChanged;
            }

        public bool RequestedState
            {
            get => this.requestedState;

            private set
                {
                // Equal values return early, so repeated recall notifications with the same state
                // raise no event.
                if (this.requestedState == value)
                    {
                    return;
                    }

                this.requestedState = value;
                this.OnRequestedStateChanged();
                }
            }

        public event EventHandler RequestedStateChanged
            {
            add => this.requestedStateChanged += value;
            remove => this.requestedStateChanged -= value;
            }

        private void OnRequestedStateChanged()
            {
            this.requestedStateChanged?.Invoke (this, EventArgs.Empty);
            }

        private void HandleSnapshotRecallStateReporterSnapshotIsBeingRecalledChanged (object sender, EventArgs e)
            {
            // The sender is ignored; the current state is read back from the static reporter each
            // time.
            this.RequestedState = SnapshotRecallStateReporter.SnapshotIsBeingRecalled;
            }
        }
    }
