/*
 * Holds one recorder at a time and keeps it in step with device settings. Settings applied before
 * a recorder exists are kept as pending and applied when CreateRecorder builds one. Number and
 * rehearse-mode changes the recorder reports are forwarded to the callback given to the
 * constructor. Access to the recorder and the pending settings goes through syncRoot. Dispose
 * destroys the recorder and drops the callback.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;

namespace LiveRecorder
{
    internal delegate void RecorderSettingsChangedHandler(LiveRecorderSettings settings);

    class RecorderBinding : HardwareObject
    {
        private readonly object syncRoot = new object();
        private RecorderSettingsChangedHandler settingsChanged;
        private Recorder recorder;
        private string recorderName = string.Empty;
        /// <summary>
        /// Settings waiting for a recorder; cleared once applied or when the recorder is destroyed.
        /// </summary>
        private LiveRecorderSettings pendingSettings;

        public RecorderBinding(RecorderSettingsChangedHandler settingsChanged)
        {
            this.settingsChanged = settingsChanged;
        }

        /// <summary>
        ///     Builds a recorder for the device, unless one already exists, and synchronizes device data with it.
        /// </summary>
        public void CreateRecorder(Recorder.Factory factory, IProvidesRecorderIO recorderIO)
        {
            lock (syncRoot)
            {
                // A repeat call keeps the existing recorder and returns inside the lock, so it
                // neither re-subscribes nor raises the callback.
                if (recorder != null) return;
                recorder = factory.BuildRecorder(recorderIO);
                recorder.Name = recorderName;

                // Runs before the event subscriptions, so change events raised by these
                // assignments do not reach this class's handlers.
                SyncPendingSettings();

                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
                recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
            }
            // Reports the full state once, outside the lock; GetSettings takes the lock again to
            // read it.
            OnSettingsChanged(GetSettings());
        }

        public void DestroyRecorder()
        {
            lock (syncRoot)
            {
                // Cleared even when no recorder exists, so settings applied earlier are not
                // carried over to the next recorder.
                pendingSettings = null;
                if (recorder == null) return;
                recorder.Dispose();
                recorder = null;
            }
        }

        public void SetName(string name)
        {
            // Stored even without a recorder, so CreateRecorder can give a later recorder this
            // name.
            recorderName = name;
            lock (syncRoot)
            {
                if (recorder != null)
                    recorder.Name = recorderName;
            }
        }

        public LiveRecorderSettings GetSettings()
        {
            lock (syncRoot)
            {
                // Null when no recorder exists; otherwise a fresh snapshot with both values set.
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
                // Replaces any earlier pending settings rather than merging them. Returns false
                // when no recorder exists yet, and the settings then wait for CreateRecorder.
                pendingSettings = settings;
                return SyncPendingSettings();
            }
        }

        /// <summary>
        ///     Synchronize device data with a recorder.
        /// </summary>
        private bool SyncPendingSettings()
        {
            // Callers hold syncRoot; only CreateRecorder and ApplySettings call this.
            if (recorder == null || pendingSettings == null)
                return false;

            // Only fields with a value are applied. For example, settings with only
            // RehearseModeEngaged = true leave the recorder number unchanged.
            if (pendingSettings.RecorderNumber.HasValue)
                recorder.RecorderNumber = (int) pendingSettings.RecorderNumber;
            if (pendingSettings.RehearseModeEngaged.HasValue)
                recorder.RehearseModeEngaged = (bool) pendingSettings.RehearseModeEngaged;
            pendingSettings = null;

            return true;
        }

        private void OnSettingsChanged(LiveRecorderSettings settings)
        {
            RecorderSettingsChangedHandler handler = settingsChanged;
            if (handler != null) handler.Invoke(settings);
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            var source = sender as Recorder;
            // Each event reports only the changed field and leaves the other one null.
            OnSettingsChanged(new LiveRecorderSettings {RecorderNumber = source.RecorderNumber});
        }

        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
        {
            var source = sender as Recorder;
            OnSettingsChanged(new LiveRecorderSettings {RehearseModeEngaged = source.RehearseModeEngaged});
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // The finally block runs the base dispose even if DestroyRecorder throws.
                if (disposing)
                {
                    DestroyRecorder();
                    settingsChanged = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
