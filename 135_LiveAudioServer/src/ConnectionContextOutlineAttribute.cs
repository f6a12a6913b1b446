/*
 * Publishes whether the Dante Expansion recorder has a non-zero recorder number as
 * RequiresMaximumVtls. If the configuration has no recorder yet, attachment waits for its
 * ConfiguredRecorder event. The flag is set as soon as a non-zero number is about to be applied,
 * but cleared only after the number has become zero. During any change it therefore leans toward
 * requiring the maximum.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.NetworkTypes;
using PRIRORA.DanteBulkIO;
using PRIRORA.RehearseMode;

namespace LiveAudioServer
{
    [Export(typeof(IRequiresMaximumVirtualTieLines))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class ConnectionContextOutlineAttribute : IRequiresMaximumVirtualTieLines
    {
        [ImportingConstructor]
        // ReSharper disable once UnusedMember.Local
        private ConnectionContextOutlineAttribute(DanteExpansionRecorderConfiguration configuration)
        {
            var recorder = configuration.Recorder;
            if (recorder != null)
            {
                AttachRecorder(recorder);
            }
            else
            {
                // Attachment is deferred until the configuration reports a recorder.
                configuration.ConfiguredRecorder += OnConfiguredRecorder;
            }
        }

        private void OnConfiguredRecorder(object sender, RecorderEventArgs e)
        {
            AttachRecorder(e.Recorder);
        }

        private void AttachRecorder(Recorder recorder)
        {
            recorder.RecorderNumberChanging += OnRecorderNumberChanging;
            recorder.RecorderNumberChanged += OnRecorderNumberChanged;
            // The initial state is taken from the current number, and the setter raises the event
            // only if this differs from the default false.
            RequiresMaximumVtls = recorder.RecorderNumber != 0;
        }

        #region Implementation of IRequiresMaximumVirtualTieLines

        private bool requiresMaximumVtls;

        public bool RequiresMaximumVtls
        {
            get { return requiresMaximumVtls; }

            private set
            {
                // Setting the same value again raises no event.
                if (requiresMaximumVtls == value) return;
                
                requiresMaximumVtls = value;
                RaiseRequiresMaximumVtlsChanged();
            }
        }


        public event EventHandler RequiresMaximumVtlsChanged;

        private void RaiseRequiresMaximumVtlsChanged()
        {
            EventHandler localCopy = RequiresMaximumVtlsChanged;
            if (localCopy != null) localCopy(this, EventArgs.Empty);
        }

        #endregion

        #region Private Event Handlers

        private void OnRecorderNumberChanging(object sender, IntValueEventArgs e)
        {
            // Acting in the Changing event makes the flag true before a new non-zero number takes
            // effect. A change to 0 is ignored here and handled in OnRecorderNumberChanged.
            if (e.IntValue != 0) RequiresMaximumVtls = true;
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            // The number is read back from the sender, which the cast requires to be a Recorder.
            if (((Recorder)sender).RecorderNumber == 0) RequiresMaximumVtls = false;
        }

        #endregion
    }
}
