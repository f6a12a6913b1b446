/*
 * Owns at most one Recorder, built on demand from a Recorder.Factory, and forwards recorder-number
 * and rehearse-mode changes to the single handler given at construction. Settings and a name
 * supplied while no recorder exists are held and applied when CreateRecorder builds one.
 * DestroyRecorder discards held settings but keeps the name. A lock guards the recorder and the
 * pending settings. The expected sequence is CreateRecorder, then any SetName, ApplySettings or
 * GetSettings calls, then DestroyRecorder or Dispose.
 */
namespace LiveRecorder
{
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RehearseMode;

    /// <summary>
    /// Given a <see cref="RecorderSettingsChangedHandler"/> delegate, this <see cref="HardwareObject"/>
    /// wraps a <see cref="Recorder"/> and raises the <see cref="RecorderSettingsChangedHandler"/> event
    /// when its properties change.
    /// </summary>
    internal class RecorderWrapper : HardwareObject
    {
        #region Fields

        private readonly object syncRoot = new object();
        private RecorderSettingsChangedHandler settingsChanged;
        private Recorder recorder;
        /// <summary>
        /// Settings waiting for a recorder. They are cleared once applied or when the recorder is
        /// destroyed, so a later CreateRecorder does not replay them.
        /// </summary>
        private LiveRecorderSettings pendingSettings;
        /// <summary>
        /// Kept apart from the recorder so that a name set before creation is still given to the
        /// recorder when it is built.
        /// </summary>
        private string recorderName = string.Empty;

        #endregion

        #region Constructors

        public RecorderWrapper(RecorderSettingsChangedHandler settingsChanged)
        {
            this.settingsChanged = settingsChanged;
        }

        #endregion

        #region Methods

        public void CreateRecorder(Recorder.Factory recorderFactory, IProvidesRecorderIO ioProvider)
        {
            lock (syncRoot)
            {
                // A second call while a recorder exists does nothing and raises no notification.
                if (recorder != null)
                {
                    return;
                }

                recorder = recorderFactory.BuildRecorder(ioProvider);
                recorder.Name = recorderName;
                // Pending settings are applied before the change handlers are attached, so any
                // change events these assignments cause are not forwarded. The full snapshot
                // raised below reports the result instead.
                ApplyPendingSettings();
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
                recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
            }

            // Raised outside the lock. If DestroyRecorder runs in between, GetSettings returns
            // null and the handler receives null.
            RaiseSettingsChanged(GetSettings());
        }

        public void DestroyRecorder()
        {
            lock (syncRoot)
            {
                // Cleared even when no recorder exists, so settings queued for a recorder that was
                // never built are dropped.
                pendingSettings = null;
                if (recorder == null)
                {
                    return;
                }

                recorder.Dispose();
                recorder = null;
            }
        }

        public void SetName(string name)
        {
            // Stored before the lock is taken, so CreateRecorder picks up the latest name even
            // when no recorder exists yet.
            recorderName = name;
            lock (syncRoot)
            {
                if (recorder != null)
                {
                    recorder.Name = recorderName;
                }
            }
        }

        public LiveRecorderSettings GetSettings()
        {
            lock (syncRoot)
            {
                // Null means no recorder exists; otherwise both fields are filled from the live
                // recorder.
                return recorder == null
                                   ? null
                                   : new LiveRecorderSettings
                                       {
                                           RecorderNumber = recorder.RecorderNumber,
                                           RehearseModeEngaged = recorder.RehearseModeEngaged
                                       };
            }
        }

        public bool ApplySettings(LiveRecorderSettings settings)
        {
            lock (syncRoot)
            {
                // This replaces any earlier pending settings rather than merging with them. For
                // example, queuing {RecorderNumber=3} and then {RehearseModeEngaged=true} before
                // creation leaves only the rehearse-mode value to apply.
                pendingSettings = settings;
                return ApplyPendingSettings();
            }
        }

        /// <summary>
        /// Callers must hold syncRoot. It returns false when there is nothing to apply or no
        /// recorder yet, and in that case the settings stay pending. Null fields leave the
        /// recorder's current value unchanged.
        /// </summary>
        private bool ApplyPendingSettings()
        {
            if (recorder == null || pendingSettings == null)
            {
                return false;
            }

            if (pendingSettings.RecorderNumber != null)
            {
                recorder.RecorderNumber = (int)pendingSettings.RecorderNumber;
            }

            if (pendingSettings.RehearseModeEngaged != null)
            {
                recorder.RehearseModeEngaged = (bool)pendingSettings.RehearseModeEngaged;
            }

            // Cleared only after a successful apply, so each queued value is written once.
            pendingSettings = null;
            return true;
        }

        private void RaiseSettingsChanged(LiveRecorderSettings settings)
        {
            var recorderSettingsChanged = settingsChanged;
            if (recorderSettingsChanged != null)
            {
                recorderSettingsChanged(settings);
            }
        }

        /// <summary>
        /// Only the changed field is forwarded, and the other is left null, so receivers must treat
        /// null fields as unchanged. The value is re-read from the sender rather than taken from
        /// the event arguments.
        /// </summary>
        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            var changedRecorder = sender as Recorder;

            var liveSettings = new LiveRecorderSettings { RecorderNumber = changedRecorder.RecorderNumber };
            RaiseSettingsChanged(liveSettings);
        }

        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
        {
            var changedRecorder = sender as Recorder;

            var liveSettings = new LiveRecorderSettings { RehearseModeEngaged = changedRecorder.RehearseModeEngaged };
            RaiseSettingsChanged(liveSettings);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    DestroyRecorder();
                    // The handler is dropped after the recorder is destroyed, so no further
                    // notifications reach it. The finally block ensures the base disposal runs
                    // even if destruction throws.
                    settingsChanged = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
