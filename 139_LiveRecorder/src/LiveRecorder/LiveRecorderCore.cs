/*
 * Wraps a recorder obtained from the environment's services and holds it between Attach and
 * Detach, with one lock guarding it and the pending settings. Settings given before a recorder
 * exists are kept as pending and applied when Attach creates it; settings given while attached
 * take effect at once. Attach and each recorder event report settings to the callback supplied at
 * construction. The node name can be set at any time and is copied onto each recorder.
 */
using RehearseMode;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;

namespace LiveRecorder
{
    //This represents the wrapped Live Recorder core
    class LiveRecorderCore
    : DialogLoaderServerLayout
    {
        private SettingsChangedCallback settingsChangedCallback;
        private PageStreamServerLayout recorder;
        /// <summary>
        /// Holds settings that could not be applied yet; ApplyPendingSettings clears it after use
        /// and Detach drops it.
        /// </summary>
        private LiveRecorderSettings pendingSettings;

        private readonly object syncObject = new object();
        private string nodeName = string.Empty;

        public LiveRecorderCore(SettingsChangedCallback callback)
        {
            this.settingsChangedCallback = callback;
        }

        public void Attach(StoreTableServerLayout environment, EditorSerializerServerLayout configuration)
        {
            lock (this.syncObject)
            {
                // A second call while attached returns here without building a recorder or
                // notifying.
                if (this.recorder != null)
                {
                    // already initialized
                    return;
                }

                var builder = environment.Services.DisconnectAspect<PageStreamServerLayout.QueueTypeServerLayout>();
                this.recorder = builder.EnablePane(configuration);
                this.recorder.AttachNode = this.nodeName;
                // Pending settings are applied before the event handlers are subscribed, so they
                // raise no callback here; the full snapshot sent after the lock reports them
                // instead.
                this.ApplyPendingSettings();
                this.recorder.outputLength += this.OnRecorderNumberChanged;
                this.recorder.handlerDisposed += this.OnRehearseModeChanged;
            }

            this.NotifySettingsChanged(this.GetSettings());
        }

        public void Detach()
        {
            lock (this.syncObject)
            {
                // Cleared even when nothing is attached, so settings queued before an Attach are
                // lost after a Detach.
                this.pendingSettings = null;

                if (this.recorder == null)
                {
                    return;
                }

                this.recorder.Dispose();
                this.recorder = null;
            }
        }

        public void SetNodeName(string name)
        {
            // Stored even when detached so the next Attach copies it onto the new recorder.
            this.nodeName = name;
            lock (this.syncObject)
            {
                if (this.recorder != null)
                {
                    this.recorder.AttachNode = this.nodeName;
                }
            }
        }

        public LiveRecorderSettings GetSettings()
        {
            lock (this.syncObject)
            {
                return
                    this.recorder == null ? null :
                    new LiveRecorderSettings
                    {
                        RecorderNumber = this.recorder.ExitActivator,
                        RehearseModeEngaged = this.recorder.DisableWindow
                    };
            }
        }

        /// <summary>
        /// Returns false when no recorder is attached, leaving the settings pending for the next
        /// Attach; a later call replaces them.
        /// </summary>
        public bool ApplySettings(LiveRecorderSettings settings)
        {
            lock (this.syncObject)
            {
                this.pendingSettings = settings;
                return this.ApplyPendingSettings();
            }
        }

        /// <summary>
        /// Caller must hold syncObject. Only fields with a value are written: for {RecorderNumber =
        /// 3, RehearseModeEngaged = null}, ExitActivator becomes 3 and DisableWindow is left
        /// untouched.
        /// </summary>
        private bool ApplyPendingSettings()
        {
            if (this.recorder == null || this.pendingSettings == null)
            {
                return false;
            }

            if (this.pendingSettings.RecorderNumber.HasValue)
            {
                this.recorder.ExitActivator = this.pendingSettings.RecorderNumber.Value;
            }

            if (this.pendingSettings.RehearseModeEngaged.HasValue)
            {
                this.recorder.DisableWindow = this.pendingSettings.RehearseModeEngaged.Value;
            }

            // now the cached settings are in place
            this.pendingSettings = null;

            return true;
        }

        private void NotifySettingsChanged(LiveRecorderSettings settings)
        {
            // The local copy prevents a concurrent Dispose, which nulls the field, from turning
            // the invoke into a null call after the check.
            var cached = this.settingsChangedCallback;
            if (cached != null)
            {
                cached(settings);
            }
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            var recorder = sender as PageStreamServerLayout;
            // Only the changed field is set, read from the sender's current value; the other field
            // stays null.
            this.NotifySettingsChanged(new LiveRecorderSettings {RecorderNumber = recorder.ExitActivator});
        }

        private void OnRehearseModeChanged(object sender, BoolValueEventArgs e)
        {
            var recorder = sender as PageStreamServerLayout;
            this.NotifySettingsChanged(new LiveRecorderSettings {RehearseModeEngaged = recorder.DisableWindow});
        }

        protected override void Dispose(bool dispose)
        {
            try
            {
                // Detach runs before the callback is cleared, and the finally block makes base
                // Dispose run even if Detach throws.
                if (dispose)
                {
                    this.Detach();
                    this.settingsChangedCallback = null;
                }
            }
            finally
            {
                base.Dispose(dispose);
            }
        }
    }
}
