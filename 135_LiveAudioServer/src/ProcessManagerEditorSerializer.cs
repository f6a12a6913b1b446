/*
 * Reports whether maximum virtual tie lines are required, which holds while the Dante expansion
 * recorder's number is nonzero. It attaches to the recorder at once if one is configured, or
 * otherwise when the configuration announces one. It then tracks the recorder's number-changing
 * and number-changed events. RequiresMaximumVtlsChanged is raised only when the flag actually
 * flips.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace LiveAudioServer
{
    [Export(typeof(IRequiresMaximumVirtualTieLines))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ProcessManagerEditorSerializer : IRequiresMaximumVirtualTieLines
    {
        private bool requiresMaximumVtls;

        [ImportingConstructor]
        private ProcessManagerEditorSerializer(DanteExpansionRecorderConfiguration recorderConfiguration)
        {
            // With an existing recorder it attaches immediately and skips subscribing. Otherwise
            // it attaches when ConfiguredRecorder fires.
            var recorder = recorderConfiguration.Recorder;
            if (recorder != null)
            {
                AttachToRecorder(recorder);
                return;
            }

            recorderConfiguration.ConfiguredRecorder += OnConfiguredRecorder;
        }

        private void OnConfiguredRecorder(object sender, RecorderEventArgs e)
        {
            AttachToRecorder(e.Recorder);
        }

        private void AttachToRecorder(Recorder recorder)
        {
            recorder.RecorderNumberChanging += OnRecorderNumberChanging;
            recorder.RecorderNumberChanged += OnRecorderNumberChanged;
            // Recorder number 0 means not required, and any other number means required. For
            // example, number 3 sets the flag to true.
            RequiresMaximumVtls = recorder.RecorderNumber != 0;
        }

        public bool RequiresMaximumVtls
        {
            get => requiresMaximumVtls;
            private set
            {
                // Equal values return early, so listeners hear only real changes.
                if (requiresMaximumVtls == value)
                {
                    return;
                }

                requiresMaximumVtls = value;
                OnRequiresMaximumVtlsChanged();
            }
        }

        public event EventHandler RequiresMaximumVtlsChanged;

        private void OnRequiresMaximumVtlsChanged()
        {
            RequiresMaximumVtlsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnRecorderNumberChanging(object sender, IntValueEventArgs e)
        {
            // Sets the flag before a move to a nonzero number, but never clears it here. A move to
            // 0 keeps the flag true until the Changed event.
            if (e.IntValue != 0)
            {
                RequiresMaximumVtls = true;
            }
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            // Clears only once the number is actually 0. Combined with the early set in Changing,
            // the flag stays true throughout any switch to or from a nonzero number.
            if (((Recorder)sender).RecorderNumber == 0)
            {
                RequiresMaximumVtls = false;
            }
        }
    }
}
