namespace LiveRecorder
{
    using PRIRORA.IODevice;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.RehearseMode;

    /// <summary>
    /// This is the hardware object that exposes readable and writeable settings on the Live Recorder
    /// hardware object in LiveRecorder
    /// </summary>
    internal class LiveRecorderObject : HardwareObject
    {
        /// <summary>
        /// The method called when a setting of the Live Recorder changes.
        /// </summary>
        private SettingsChangedHandler settingsChanged;

        /// <summary>
        /// The Live Recorder that this HardwareObject controls.
        /// </summary>
        private Recorder recorder;

        /// <summary>
        /// The settings that are being set into the recorder.
        /// </summary>
        private LiveRecorderSettings settings;

        /// <summary>
        /// An object that is used to synchronize access to shared resources.
        /// </summary>
        private readonly object lockObject = new object();

        /// <summary>
        /// The name of the recorder to assign to the recorder when it builds.
        /// </summary>
        private string recorderName = string.Empty;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="LiveRecorderObject"/> class with the method
        /// to call when a setting changes.
        /// </summary>
        public LiveRecorderObject(SettingsChangedHandler settingsChanged)
        {
            this.settingsChanged = settingsChanged;
        }

        /// <summary>
        /// Builds the <see cref="Recorder"/> instance using the <paramref name="factory"/> parameter
        /// and the <paramref name="recorderIO"/> parameter.
        /// </summary>
        /// <param name="factory">The factory for building <see cref="Recorder"/> instances.</param>
        /// <param name="recorderIO">The RehearseMode.IProvidesRecorderIO implementation such as <b>LiveRecorderDomains</b> exposing
        /// the IO for the Live Recorder Device.</param>
        public void BuildLiveRecorder(Recorder.Factory factory, IProvidesRecorderIO recorderIO)
        {
            // Building and destroying share this lock, so two concurrent builds cannot both pass
            // the null check and create two recorders.
            lock (lockObject)
            {
                // A second build while a recorder exists is ignored; DestroyLiveRecorder must run
                // first for a new recorder to be built.
                if (this.recorder != null)
                {
                    return;
                }

                // build the Live Recorder, set the name and events.
                this.recorder = factory.BuildRecorder(recorderIO);
                // The name is applied before any settings so the recorder is named from the moment
                // it exists, using whatever SetName stored earlier.
                this.recorder.Name = this.recorderName;
                // Settings stored by SetSettings before the recorder existed are applied here,
                // before the change handlers are attached, so applying them raises no per-setting
                // notifications.
                this.Initialize();
                this.recorder.RecorderNumberChanged += this.OnRecorderNumberChanged;
                this.recorder.RehearseModeEngagedChanged += this.OnRehearseModeEngagedChanged;
            }

            // Raised outside the lock so the owner's handler can call back into this object
            // without deadlocking; it reports the full current settings once after a build.
            this.OnSettingsChanged(this.GetSettings());
        }

        /// <summary>
        /// Destroys the Live Recorder instance and its setting instance.  Live Recorder no longer
        /// available in system.
        /// </summary>
        public void DestroyLiveRecorder()
        {
            lock (this.lockObject)
            {
                // Pending settings are discarded even when no recorder exists, so settings stored
                // before a destroy never reach a later build.
                this.settings = null;

                if (this.recorder == null)
                {
                    return;
                }

                // The recorder's change events are not unsubscribed here; disposing the recorder
                // is relied on to stop further callbacks.
                this.recorder.Dispose();
                this.recorder = null;
            }
        }

        /// <summary>
        /// Sets the name to be assigned to the Live Recorder when it is built.
        /// </summary>
        /// <param name="name">The name of the Live Recorder device in the service.</param>
        public void SetName(string name)
        {
            // save off the name so next time a recorder is built, the recorder will have the
            // name set
            this.recorderName = name;

            // if the recorder exists, set its name.
            lock (this.lockObject)
            {
                if (this.recorder != null)
                {
                    // The name field is written outside the lock, but the live recorder is only
                    // renamed under it, so the recorder cannot be disposed mid-rename.
                    this.recorder.Name = this.recorderName;
                }
            }
        }

        /// <summary>
        /// Gets the live recorder settings from the device, this method creates the settings
        /// instance every time, it does not return a locally managed instance.
        /// </summary>
        public LiveRecorderSettings GetSettings()
        {
            lock (this.lockObject)
            {
                if (this.recorder == null)
                {
                    // Null means no recorder exists, not that the settings are empty.
                    return null;
                }

                return new LiveRecorderSettings
                {
                    RecorderNumber = this.recorder.RecorderNumber,
                    RehearseModeEngaged = this.recorder.RehearseModeEngaged,
                };
            }
        }

        /// <summary>
        /// Sets the live recorder settings into the device, this method does not retain the settings instance.
        /// If a recorder is instantiated, the settings are settings onto the recorder immediately, if no 
        /// recorder is instantiated, the settings are retained and settable when the recorder is instantiated
        /// via the call to BuildLiveRecorder.
        /// </summary>
        public bool SetSettings(LiveRecorderSettings newSettings)
        {
            lock (this.lockObject)
            {
                // The settings replace any earlier pending ones rather than merging with them; an
                // earlier value missing from the new instance is lost.
                this.settings = newSettings;
                // Returns false when no recorder exists yet, meaning the settings were kept for
                // the next build rather than applied.
                return this.Initialize();
            }
        }

        /// <summary>
        /// Updates any settable properties on the live recorder with the loaded settings.
        /// </summary>
        private bool Initialize()
        {
            // Callers must hold lockObject; both callers in this class do.
            if ((this.recorder == null) || (this.settings == null))
            {
                return false;
            }

            // Only values that are set are written, so a settings instance with one field left
            // null leaves that recorder setting unchanged.
            if (this.settings.RecorderNumber.HasValue)
            {
                this.recorder.RecorderNumber = this.settings.RecorderNumber.Value;
            }

            if (this.settings.RehearseModeEngaged.HasValue)
            {
                this.recorder.RehearseModeEngaged = this.settings.RehearseModeEngaged.Value;
            }

            // Pending settings are cleared once applied so a later build does not apply them
            // again.
            this.settings = null;
            return true;
        }

        private void OnSettingsChanged(LiveRecorderSettings changedSettings)
        {
            // The handler is copied to a local so that Dispose clearing the field between the
            // check and the call cannot cause a null invocation.
            SettingsChangedHandler eventHandler = this.settingsChanged;
            if (eventHandler != null)
            {
                eventHandler(changedSettings);
            }
        }

        /// <summary>
        /// Called when the recorder number of the Recorder changes.
        /// </summary>
        /// <param name="sender">The Recorder that has changed its settings.</param>
        /// <param name="e">Argument that indicates the event does not indicate any specific changed settings
        /// but the current values of the device.</param>
        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            // Only the recorder number is set, so the owner receives a partial settings instance
            // with the other field null.
            Recorder devChanged = sender as Recorder;
            LiveRecorderSettings settings = new LiveRecorderSettings
            {
                RecorderNumber = devChanged.RecorderNumber,
            };

            this.OnSettingsChanged(settings);
        }

        /// <summary>
        /// Called when the rehearse mode of the Recorder changes.
        /// </summary>
        /// <param name="sender">The Recorder that has changed its settings.</param>
        /// <param name="e">Argument that indicates the event does not indicate any specific changed settings
        /// but the current values of the device.</param>
        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
        {
            // Only the rehearse mode is set; the recorder number in the reported settings stays
            // null.
            Recorder devChanged = sender as Recorder;
            LiveRecorderSettings settings = new LiveRecorderSettings
            {
                RehearseModeEngaged = devChanged.RehearseModeEngaged,
            };

            this.OnSettingsChanged(settings);
        }

        /// <summary>
        /// Disposes of any resources held by unmanaged code, does nothing if the disposing parameter is false.
        /// </summary>
        /// <param name="disposing">True indicates that this method called from programatic disposal; false indicates that this method is called from
        /// finalization.  When false, only unmanaged resources should be disposed because other managed resources may have been deleted by the garbage collector.</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The recorder is destroyed before the handler is cleared; destroying raises
                    // no settings notification.
                    this.DestroyLiveRecorder();
                    this.settingsChanged = null;
                }
            }
            finally
            {
                // The base disposal runs even if destroying the recorder throws.
                base.Dispose(disposing);
            }
        }
    }
}
