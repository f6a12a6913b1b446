/*
 * Reports whether the maximum number of virtual tie lines is required, which holds while the Dante
 * expansion recorder has a nonzero channel block id. The recorder may not exist yet when this part
 * is composed. The constructor therefore either attaches to it at once or waits for
 * BulkIOController's recorder configuration to announce it. Once attached, the flag is raised on
 * ChannelBlockIdChanging and lowered on ChannelBlockIdChanged. RequiresMaximumVtlsChanged fires
 * only on real transitions.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace LiveAudioServer {
    [Export(typeof(IRequiresMaximumVirtualTieLines))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DetectedDanteExpansionMaxVirtualTieLineRequester : IRequiresMaximumVirtualTieLines {
        private bool _requiresMaximumVtls;
        private EventHandler _requiresMaximumVtlsChanged;

        [ImportingConstructor]
        private DetectedDanteExpansionMaxVirtualTieLineRequester(BulkIOController bulkIoController) {
            Recorder danteExpansionRecorder = bulkIoController.DanteExpansionRecorderConfiguration.Recorder;
            if (danteExpansionRecorder != null) {
                _CleanUp(danteExpansionRecorder);
            } else {
                // The recorder is not configured yet, so attaching waits until
                // BulkIOController.FinishInit configures it.
                bulkIoController.DanteExpansionRecorderConfiguration.ConfiguredDanteExpansionRecorder += _DanteExpansionRecorderConfiguration_ConfiguredDanteExpansionRecorder;
            }
        }

        private void _DanteExpansionRecorderConfiguration_ConfiguredDanteExpansionRecorder(object sender, RecorderEventArgs e) {
            _CleanUp(e.Recorder);
        }

        private void _CleanUp(Recorder recorder) {
            PriroraAssert.Assert(recorder != null, "danteExpansionRecorder is null.");

            recorder.ChannelBlockIdChanging += Recorder_ChannelBlockIdChanging;
            recorder.ChannelBlockIdChanged += Recorder_ChannelBlockIdChanged;
            // Takes the initial value from the recorder's current block id, because no change
            // event has fired yet.
            RequiresMaximumVtls = recorder.ChannelBlockId != 0;
        }

        public bool RequiresMaximumVtls {
            get { return _requiresMaximumVtls; }
            private set {
                // Equal values are skipped, so subscribers only hear real transitions.
                if (_requiresMaximumVtls == value) { return; }
                _requiresMaximumVtls = value;
                _OnRequiresMaximumVtlsChanged();
            }
        }

        public event EventHandler RequiresMaximumVtlsChanged {
            add {
                EventHandler handler;
                EventHandler assumed;
                do {
                    assumed = _requiresMaximumVtlsChanged;
                    handler = (EventHandler)Delegate.Combine(assumed, value);
                }
                while (assumed != System.Threading.Interlocked.CompareExchange(ref _requiresMaximumVtlsChanged, handler, assumed));
            }
            remove {
                EventHandler handler;
                EventHandler assumed;
                do {
                    assumed = _requiresMaximumVtlsChanged;
                    handler = (EventHandler)Delegate.Remove(assumed, value);
                }
                while (assumed != System.Threading.Interlocked.CompareExchange(ref _requiresMaximumVtlsChanged, handler, assumed));
            }
        }

        private void _OnRequiresMaximumVtlsChanged() {
            if (_requiresMaximumVtlsChanged != null) { _requiresMaximumVtlsChanged(this, EventArgs.Empty); };
        }

        /// <summary>
        /// Runs before the id changes. A nonzero incoming id raises the flag early, so maximum VTLs
        /// are already required when the recorder switches. A zero incoming id is left to the
        /// Changed handler.
        /// </summary>
        private void Recorder_ChannelBlockIdChanging(object sender, IntValueEventArgs e) {
            if (e.IntValue != 0) { RequiresMaximumVtls = true; }
        }

        /// <summary>
        /// The flag is lowered only after the id has actually become zero, so it stays set for the
        /// whole of a change away from a nonzero block.
        /// </summary>
        private void Recorder_ChannelBlockIdChanged(object sender, IntValueEventArgs e) {
            if (((Recorder)sender).ChannelBlockId == 0) { RequiresMaximumVtls = false; }
        }
    }
}
