/*
 * Keeps at most one ConfigSerializerAspectToken at a time and relays its recorder number and
 * rehearse-mode values in both directions. ClearStream creates it and hooks its two change events,
 * and ExitEmulator disposes and drops it. Each change event is forwarded through the
 * ProcessCollection delegate as a LiveRecorderSettings that carries only the changed value. Every
 * access to the current object is serialized by locking reasonHeader. The QuoteStub string is
 * remembered in pathMap so that it survives between one object and the next.
 */
using PRIRORA.IODevice;
using RehearseMode;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;

namespace LiveRecorder
{
    using LiveRecorderStatus = PRIRORA.NetworkTypes.IODevice.LiveRecorderSettings;

    internal class ActivatorEditor : ActivatorQueue
    {
        private ProcessCollection queryMap;
        private ConfigSerializerAspectToken currentSyncObject;
        private readonly object reasonHeader = new object();
        private string pathMap = string.Empty;

        public ActivatorEditor(ProcessCollection queryID)
        {
            this.queryMap = queryID;
        }

        public void ClearStream(AspectTokenAspectToken queryID)
        {
            lock (this.reasonHeader)
            {
                if (this.currentSyncObject != null)
                {
                    // A second call while an object exists is ignored: the new queryID is dropped
                    // and the existing object keeps its event subscriptions.
                    return;
                }

                // Copying pathMap here applies a value that UncheckQueue set before any object
                // existed.
                this.currentSyncObject = new ConfigSerializerAspectToken(queryID) { QuoteStub = this.pathMap };
                this.currentSyncObject.uriCache += this.FreeStore;
                this.currentSyncObject.previousHandler += this.ConnectQueue;
            }
        }

        public void ExitEmulator()
        {
            lock (this.reasonHeader)
            {
                if (this.currentSyncObject == null)
                {
                    return;
                }

                this.currentSyncObject.Dispose();
                this.currentSyncObject = null;
            }
        }

        public void UncheckQueue(string queryID)
        {
            // The value is stored even when no object exists, so the next ClearStream picks it up.
            this.pathMap = queryID;
            lock (this.reasonHeader)
            {
                if (this.currentSyncObject != null)
                {
                    this.currentSyncObject.QuoteStub = this.pathMap;
                }
            }
        }

        public LiveRecorderStatus UnregisterBookmark()
        {
            lock (this.reasonHeader)
            {
                // Returns null when no object exists; otherwise it returns a snapshot with both
                // values filled.
                return this.currentSyncObject == null ? null : new LiveRecorderStatus
                    {
                        RecorderNumber = this.currentSyncObject.SaveStub,
                        RehearseModeEngaged = this.currentSyncObject.ReplaceToolbar
                    };
            }
        }

        public void ResolvePane(LiveRecorderStatus queryID)
        {
            lock (this.reasonHeader)
            {
                if (this.currentSyncObject == null)
                {
                    return;
                }

                // A null field means leave that value unchanged, so a caller can update just one
                // of the two.
                if (queryID.RecorderNumber != null)
                {
                    this.currentSyncObject.SaveStub = queryID.RecorderNumber.Value;
                }
                if (queryID.RehearseModeEngaged != null)
                {
                    this.currentSyncObject.ReplaceToolbar = queryID.RehearseModeEngaged.Value;
                }
            }
        }

        private void RebuildActivator(LiveRecorderStatus queryID)
        {
            // Reading the field once means Dispose nulling queryMap cannot land between the null
            // check and the call.
            var temp = this.queryMap;
            temp?.Invoke(queryID);
        }

        private void FreeStore(object sender, IntValueEventArgs e)
        {
            var settings = sender as ConfigSerializerAspectToken;
            // Only RecorderNumber is set and RehearseModeEngaged stays null, so the receiver can
            // tell which value changed.
            var status = new LiveRecorderStatus { RecorderNumber = settings.SaveStub };
            this.RebuildActivator(status);
        }

        private void ConnectQueue(object sender, BoolValueEventArgs e)
        {
            var settings = sender as ConfigSerializerAspectToken;
            var status = new LiveRecorderStatus { RehearseModeEngaged = settings.ReplaceToolbar };
            this.RebuildActivator(status);
        }

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if ExitEmulator throws.
            try
            {
                if (disposing)
                {
                    this.ExitEmulator();
                    this.queryMap = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
