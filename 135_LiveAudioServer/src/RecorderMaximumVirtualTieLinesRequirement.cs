/*
 * Reports whether the Dante recorder needs the maximum number of virtual tie lines, which holds
 * while its recorder number is nonzero. It attaches to the recorder at once if one exists, or else
 * when the configuration raises ConfiguredRecorder. The flag is raised on RecorderNumberChanging,
 * before the number changes, and cleared only after RecorderNumberChanged leaves it at zero.
 * Moving between two nonzero numbers therefore keeps it true throughout. The change event fires
 * only when the flag actually flips.
 */
#define TRACE

using System;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.AudioEngineLib;
using PRIRORA.DanteBulkIO;
using PRIRORA.RehearseMode;
using PRIRORA.NetworkTypes;
using PRIRORA.IODevice;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IRequiresMaximumVirtualTieLines))]
    sealed class RecorderMaximumVirtualTieLinesRequirement : IRequiresMaximumVirtualTieLines
    {
        #region constructors

        [ImportingConstructor]
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "A small risk for a certain reduce in code.")]
        private RecorderMaximumVirtualTieLinesRequirement(DanteExpansionRecorderConfiguration recorderConfiguration)
        {
            // The recorder may not be configured yet at composition time. In that case attachment
            // waits for the event.
            var recorder = recorderConfiguration.Recorder;

            if (recorder != null)
            {
                AttachToRecorder(recorder);
            }
            else
            {
                recorderConfiguration.ConfiguredRecorder += OnConfiguredRecorder;
            }
        }

        private void OnConfiguredRecorder(object sender, RecorderEventArgs e)
        {
            AttachToRecorder(e.Recorder);
        }

        private void AttachToRecorder(Recorder recorder)
        {
            recorder.RecorderNumberChanging += OnRecorderNumberChanging;
            recorder.RecorderNumberChanged += OnRecorderNumberChanged;

            // The flag is initialised from the recorder's current number. For example, recorder
            // number 2 gives true.
            RequiresMaximumVtls = (recorder.RecorderNumber != 0);
        }

        #endregion

        #region IRequiresMaximumVirtualTieLines

        public bool RequiresMaximumVtls
        {
            get
            {
                return _requiresMaximumVtls;
            }
            private set
            {
                // This guard stops repeated assignments from raising duplicate change events.
                if (_requiresMaximumVtls == value)
                {
                    return;
                }

                _requiresMaximumVtls = value;
                OnRequiresMaximumVtlsChanged();
            }
        }

        public event EventHandler RequiresMaximumVtlsChanged;

        private void OnRequiresMaximumVtlsChanged()
        {
            var subscription = RequiresMaximumVtlsChanged;
            if (subscription != null)
            {
                subscription(this, EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// For example, a change from 0 to 3 sets the flag before the new number takes effect. A
        /// change to 0 is left for the Changed handler.
        /// </summary>
        private void OnRecorderNumberChanging(object sender, IntValueEventArgs e)
        {
            if (e.IntValue != 0)
            {
                RequiresMaximumVtls = true;
            }
        }

        /// <summary>
        /// The number is read back from the sender, which must be a Recorder, after the change has
        /// taken effect.
        /// </summary>
        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            if (((Recorder)sender).RecorderNumber == 0)
            {
                RequiresMaximumVtls = false;
            }
        }

        #region nonatomic fields

        private bool _requiresMaximumVtls;

        #endregion
    }
}
