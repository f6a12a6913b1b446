/*
 * Reports whether maximum virtual tie lines are required: true while the expansion recorder has a
 * nonzero recorder number. If the recorder already exists at construction it is monitored at once,
 * otherwise monitoring starts when ConfiguredRecorder fires. The setter raises
 * RequiresMaximumVtlsChanged only on a real change of value.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.RehearseMode;

namespace LiveAudioServer
{
    [Export(typeof(IRequiresMaximumVirtualTieLines))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MenuTreeGroupAttribute : IRequiresMaximumVirtualTieLines
    {
        private bool requiresMaximumVtls;

        [ImportingConstructor]
        private MenuTreeGroupAttribute(DanteExpansionRecorderConfiguration configuration)
        {
            var recorder = configuration.Recorder;
            if (recorder != null)
            {
                MonitorRecorder(recorder);
                // Returning here skips the ConfiguredRecorder subscription, so an existing
                // recorder is not monitored twice.
                return;
            }
            configuration.ConfiguredRecorder += OnConfigurationConfiguredRecorder;
        }

        private void OnConfigurationConfiguredRecorder(object sender, RecorderEventArgs e)
        {
            MonitorRecorder(e.Recorder);
        }

        private void MonitorRecorder(Recorder recorder)
        {
            recorder.RecorderNumberChanging += OnRecorderRecorderNumberChanging;
            recorder.RecorderNumberChanged += OnRecorderRecorderNumberChanged;
            // Seeds the flag from the current number, which raises the change event only if the
            // result differs from the previous value.
            RequiresMaximumVtls = recorder.RecorderNumber != 0;
        }

        public bool RequiresMaximumVtls
        {
            get { return requiresMaximumVtls; }
            private set
            {
                if (requiresMaximumVtls == value)
                {
                    return;
                }
                requiresMaximumVtls = value;
                RaiseRequiresMaximumVtlsChanged();
            }
        }

        public event EventHandler RequiresMaximumVtlsChanged;

        private void RaiseRequiresMaximumVtlsChanged()
        {
            // The local copy keeps a handler that detaches between the check and the call from
            // causing a null invocation.
            var handler = RequiresMaximumVtlsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnRecorderRecorderNumberChanging(object sender, PRIRORA.NetworkTypes.IntValueEventArgs e)
        {
            // The flag becomes true before the number actually changes, so a nonzero number is
            // covered from the start. A move to zero is left for the Changed handler.
            if (e.IntValue != 0)
            {
                RequiresMaximumVtls = true;
            }
        }

        private void OnRecorderRecorderNumberChanged(object sender, PRIRORA.NetworkTypes.IntValueEventArgs e)
        {
            // Reads the committed number from the sender, which must be a Recorder or the cast
            // throws. For example, going from 3 to 0, Changing saw 0 and did nothing, and here the
            // flag drops to false.
            var recorder = (Recorder) sender;
            if (recorder.RecorderNumber == 0)
            {
                RequiresMaximumVtls = false;
            }
        }
    }
}
