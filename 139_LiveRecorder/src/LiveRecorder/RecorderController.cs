/*
 * Owns at most one Recorder and mediates its settings. Settings applied before the recorder exists
 * stay pending until CreateRecorder builds it, and DestroyRecorder discards them. Recorder number
 * and rehearse mode changes reach the constructor's callback as LiveRecorderSettings that carry
 * only the changed field. syncRoot guards the recorder and the pending settings.
 */
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;

namespace LiveRecorder
{
    class RecorderController : HardwareObject
    {
        LiveRecorderSettingsChangedHandler settingsChangedCallback; //callback_onLiveRecorderSettingsChanged
        Recorder recorder;
        LiveRecorderSettings pendingSettings;

        readonly object syncRoot = new object();

        string recorderName = string.Empty;

        public RecorderController(LiveRecorderSettingsChangedHandler settingsChangedCallback)
        {
            this.settingsChangedCallback = settingsChangedCallback;
        }

        public void CreateRecorder(Recorder.Factory recorderFactory, IProvidesRecorderIO recorderIO)
        {
            lock (syncRoot)
            {
                // A second call while a recorder exists is ignored, so the factory builds only one
                // recorder.
                if (recorder != null)
                    return;

                recorder = recorderFactory.BuildRecorder(recorderIO);
                recorder.Name = recorderName;
                // Pending settings are applied before the change handlers are attached, so
                // applying them raises no partial callbacks. A single full snapshot is sent after
                // the lock instead.
                TryApplyPendingSettings();
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
                recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
            }
            RaiseSettingsChanged(GetSettings());
        }

        public void DestroyRecorder()
        {
            lock (syncRoot)
            {
                // Pending settings are dropped even when no recorder exists.
                pendingSettings = null;
                if (recorder == null)
                    return;

                recorder.Dispose();
                recorder = null;
            }
        }

        public void SetName(string name)
        {
            // The name is stored so that a recorder created later receives it.
            recorderName = name;
            lock(syncRoot)
            {
                if (recorder != null)
                    recorder.Name = recorderName;
            }
        }

        public LiveRecorderSettings GetSettings()
        {
            lock(syncRoot)
                return recorder == null ? null : new LiveRecorderSettings()
                                                 {
                                                     RecorderNumber = recorder.RecorderNumber,
                                                     RehearseModeEngaged = recorder.RehearseModeEngaged
                                                 };
        }

        /// <summary>
        /// Returns true only if a recorder exists and the settings were applied now. Otherwise they
        /// stay pending and replace any earlier pending settings. Passing null clears pending
        /// settings and returns false.
        /// </summary>
        public bool ApplySettings(LiveRecorderSettings settings)
        {
            lock(syncRoot)
            {
                pendingSettings = settings;
                return TryApplyPendingSettings();
            }
        }

        /// <summary>
        /// Callers must hold syncRoot. Only fields that have a value are written, so null fields
        /// leave the recorder's current value unchanged.
        /// </summary>
        private bool TryApplyPendingSettings()
        {
            if (recorder == null || pendingSettings == null)
                return false;

            if (pendingSettings.RecorderNumber.HasValue)
                recorder.RecorderNumber = pendingSettings.RecorderNumber.Value;

            if (pendingSettings.RehearseModeEngaged.HasValue)
                recorder.RehearseModeEngaged = pendingSettings.RehearseModeEngaged.Value;

            pendingSettings = null;
            return true;
        }

        private void RaiseSettingsChanged(LiveRecorderSettings settings) {
            // The local copy keeps Dispose from nulling the field between the check and the
            // invoke.
            LiveRecorderSettingsChangedHandler callback = settingsChangedCallback;
            if (callback != null) 
                callback.Invoke(settings);
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            var recorder = sender as Recorder;
            RaiseSettingsChanged(new LiveRecorderSettings() { RecorderNumber = recorder.RecorderNumber });
        }

        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
        {
            var recorder = sender as Recorder;
            RaiseSettingsChanged(new LiveRecorderSettings() { RehearseModeEngaged = recorder.RehearseModeEngaged });
        }

        /// <summary>
        /// Managed disposal destroys the recorder and drops the callback. Base disposal runs even
        /// if that throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    DestroyRecorder();
                    settingsChangedCallback = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
