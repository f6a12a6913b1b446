/*
 * Owns at most one Recorder at a time and passes settings between it and the callback given to the
 * constructor. Settings applied before CreateRecorder are held in pendingSettings and pushed into
 * the recorder once it is built. DestroyRecorder discards both the recorder and any pending
 * settings. Changes the recorder reports through its events are forwarded as partial
 * LiveRecorderSettings that carry only the changed field. syncRoot serialises every access to
 * recorder and pendingSettings.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace LiveRecorder
{
	internal delegate void SettingsChangedHandler(LiveRecorderSettings settings);

	internal class RecorderController : HardwareObject
	{
        private readonly object syncRoot = new object();
		private SettingsChangedHandler settingsChanged;
        private Recorder recorder;
        private LiveRecorderSettings pendingSettings;
        /// <summary>
        /// The name is kept here so that a recorder built later by CreateRecorder receives it.
        /// </summary>
        private string recorderName = string.Empty;
        
        public RecorderController(SettingsChangedHandler settingsChanged) {
            this.settingsChanged = settingsChanged;
        }
        
        public void CreateRecorder(Recorder.Factory factory, IProvidesRecorderIO recorderIO) {
            lock (syncRoot) {
                // A second call while a recorder exists does nothing and raises no settings
                // callback.
                if (recorder != null) {
                    return;
                }
                this.recorder = factory.BuildRecorder(recorderIO);
                recorder.Name = recorderName;
                
                ApplyPendingSettings();

                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
                recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
            }

            // The callback runs outside the lock and receives both fields read back from the new
            // recorder.
            RaiseSettingsChanged(GetSettings());
        }
        
        public void DestroyRecorder() {
            lock (syncRoot)
            {
                // Pending settings are dropped even when no recorder exists, so they cannot reach
                // the next recorder.
                this.pendingSettings = null;
                if (recorder == null) {
                    return;
                }
                recorder.Dispose();
                recorder = null;
            }
        }

		public void SetName(string name)
		{
			recorderName = name;
			lock (syncRoot)
			{
				if (recorder != null) {
					recorder.Name = recorderName;
				}
			}
		}

        public LiveRecorderSettings GetSettings() {
            lock (syncRoot) {
                // Returns null while no recorder exists.
                return recorder == null ? null : new LiveRecorderSettings {
                                                                                             RecorderNumber = recorder.RecorderNumber,
                                                                                             RehearseModeEngaged = recorder.RehearseModeEngaged
                                                                                         };
            }
        }
        
        public bool ApplySettings(LiveRecorderSettings settings) {
            lock (syncRoot) {
                // This replaces any earlier pending settings instead of merging with them. With no
                // recorder yet, the method returns false and the settings wait for CreateRecorder.
                this.pendingSettings = settings;
                return ApplyPendingSettings();
            }
        }
        
        /// <summary>
        /// Callers must hold syncRoot. Null fields leave the recorder unchanged: for example,
        /// RecorderNumber 3 with RehearseModeEngaged null sets only the number.
        /// </summary>
        private bool ApplyPendingSettings() {
            if (recorder == null || pendingSettings == null) {
                return false;
            }

            if (pendingSettings.RecorderNumber.HasValue) {
                recorder.RecorderNumber = pendingSettings.RecorderNumber.Value;
            }
            if (pendingSettings.RehearseModeEngaged.HasValue) {
                recorder.RehearseModeEngaged = pendingSettings.RehearseModeEngaged.Value;
            }

            // Clearing the pending settings makes them apply only once.
            pendingSettings = null;
            return true;
        }
        
        private void RaiseSettingsChanged(LiveRecorderSettings settings) {
        	// Copying the delegate to a local keeps the null check and the call on the same
        	// delegate, even if Dispose clears the field in between.
        	var handler = settingsChanged;
        	if (handler != null)
        	{
        		handler(settings);
        	}
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e) {
            var c = sender as Recorder;
            // Only RecorderNumber is set, so the receiver sees the rehearse-mode field as null,
            // meaning unchanged.
            RaiseSettingsChanged(new LiveRecorderSettings {
																		  RecorderNumber = c.RecorderNumber
                                                                      });
        }

        private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e) {
            var c = sender as Recorder;
            RaiseSettingsChanged(new LiveRecorderSettings {
                                                                          RehearseModeEngaged = c.RehearseModeEngaged
                                                                      });
        }
        
        protected override void Dispose(bool disposing)
        {
        	try {
        		if (disposing)
        		{
                    DestroyRecorder();
                    // Dropping the callback after the recorder is destroyed stops any further
                    // notifications.
                    settingsChanged = null;
                }
        	}
        	finally {
        		base.Dispose(disposing);
        	}
        }
	}
}
