/*
 * Reports whether the recorder needs the maximum number of virtual tie lines, which is whenever
 * its recorder number is nonzero. If the recorder already exists the constructor attaches to it at
 * once; otherwise it waits for the ConfiguredRecorder event. After attaching, the recorder's
 * number-changing and number-changed events keep the flag current, and RequiresMaximumVtlsChanged
 * is raised only when the flag actually flips.
 */
namespace LiveAudioServer
{
    using System;
    using System.ComponentModel.Composition;
    using PRIRORA.DanteBulkIO;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RehearseMode;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRequiresMaximumVirtualTieLines))]
    sealed class RecorderVirtualTieLinesRequirement : IRequiresMaximumVirtualTieLines
    {
        bool requiresMaximumVtls;

        [ImportingConstructor]
        RecorderVirtualTieLinesRequirement(DanteExpansionRecorderConfiguration recorderConfiguration)
        {
            var recorder = recorderConfiguration.Recorder;

            // A recorder that is already configured is attached immediately, since no
            // ConfiguredRecorder event may follow.
            if (recorder != null)
            {
                AttachRecorder(recorder);
            }
            else
            {
                recorderConfiguration.ConfiguredRecorder += OnConfiguredRecorder;
            }
        }

        void OnConfiguredRecorder(object sender, RecorderEventArgs e)
        {
            AttachRecorder(e.Recorder);
        }

        void AttachRecorder(Recorder recorder)
        {
            recorder.RecorderNumberChanging += OnRecorderNumberChanging;
            recorder.RecorderNumberChanged += OnRecorderNumberChanged;

            // Sets the initial flag from the current number; starting from false, a nonzero number
            // raises the change event once.
            RequiresMaximumVtls = recorder.RecorderNumber != 0;
        }

        #region IRequiresMaximumVirtualTieLines members

        public bool RequiresMaximumVtls
        {
            get { return requiresMaximumVtls; }

            private set
            {
                // Skips the event when the value is unchanged, so repeated updates raise nothing.
                if (requiresMaximumVtls == value)
                    return;

                requiresMaximumVtls = value;

                RaiseRequiresMaximumVtlsChanged();
            }
        }

        public event EventHandler RequiresMaximumVtlsChanged;

        #endregion

        void RaiseRequiresMaximumVtlsChanged()
        {
            // Copying the delegate to a local keeps a handler that unsubscribes between the null
            // check and the call from causing a NullReferenceException.
            var handler = RequiresMaximumVtlsChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        void OnRecorderNumberChanging(object sender, IntValueEventArgs e)
        {
            // The flag is raised before the change and lowered only after it: a change from 0 to 3
            // sets true in this handler, while a change from 3 to 0 does nothing here and sets
            // false in OnRecorderNumberChanged, so the flag stays true throughout the transition.
            if (e.IntValue != 0)
            {
                RequiresMaximumVtls = true;
            }
        }

        void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            // This handler reads the number back from the sending recorder, not from the event
            // arguments.
            if (((Recorder)sender).RecorderNumber == 0)
            {
                RequiresMaximumVtls = false;
            }
        }
    }
}
