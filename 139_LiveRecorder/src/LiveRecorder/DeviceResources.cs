/*
 * Owns at most one Recorder for a device and keeps its name and settings in step with it, with
 * recorder and pending settings guarded by syncLock. Settings given before the recorder exists are
 * held as pending and applied when CreateRecorder builds it. DestroyRecorder or Dispose discards
 * them. Recorder change events are forwarded to the settings handler as partial settings that
 * carry only the changed field.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace LiveRecorder
{
	internal class DeviceResources : HardwareObject
	{
		#region RecorderObject

		public DeviceResources(SettingsChangedHandler settingsChangedHandler)
		{
			this.settingsChangedHandler = settingsChangedHandler;
		}

		/// <summary>
		/// Repeated calls keep the first recorder. A new one gets the stored name and any pending
		/// settings before it is subscribed to.
		/// </summary>
		public void CreateRecorder(Recorder.Factory factory, IProvidesRecorderIO recorderIO)
		{
			lock (syncLock)
			{
				if (recorder != null)
					return;

				recorder = factory.BuildRecorder(recorderIO);
				recorder.Name = name;
				ApplyPendingSettings();
				recorder.RecorderNumberChanged += Recorder_RecorderNumberChanged;
				recorder.RehearseModeEngagedChanged += Recorder_RehearseModeEngagedChanged;
			}

			// Runs outside the lock. The full snapshot comes from GetSettings, which locks on its
			// own.
			OnSettingsChanged(GetSettings());
		}

		public void DestroyRecorder()
		{
			lock (syncLock)
			{
				// Cleared even when no recorder exists, so settings queued before a destroy do not
				// reach the next CreateRecorder.
				pendingSettings = null;

				if (recorder == null)
					return;

				recorder.Dispose();
				recorder = null;
			}
		}

		public void SetName(string name)
		{
			// Stored even without a recorder so that a later CreateRecorder can apply it.
			this.name = name;

			lock (syncLock)
			{
				if (recorder != null)
				{
					recorder.Name = this.name;
				}
			}
		}

		public LiveRecorderSettings GetSettings()
		{
			lock (syncLock)
			{
				return recorder == null
					? null
					: new LiveRecorderSettings()
					{
						RecorderNumber = recorder.RecorderNumber,
						RehearseModeEngaged = recorder.RehearseModeEngaged
					};
			}
		}

		/// <summary>
		/// Returns false when no recorder exists and keeps the settings pending. A later call
		/// replaces them rather than merging: RecorderNumber=3 followed by RehearseModeEngaged=true
		/// leaves only the rehearse value to apply.
		/// </summary>
		public bool ApplySettings(LiveRecorderSettings settings)
		{
			lock (syncLock)
			{
				pendingSettings = settings;
				return ApplyPendingSettings();
			}
		}
		
		/// <summary>
		/// The caller must hold syncLock. Only fields that have values are written, and null fields
		/// leave the recorder unchanged.
		/// </summary>
		private bool ApplyPendingSettings()
		{
			if (recorder == null || pendingSettings == null)
				return false;

			if (pendingSettings.RecorderNumber.HasValue)
			{
				recorder.RecorderNumber = pendingSettings.RecorderNumber.Value;
			}

			if (pendingSettings.RehearseModeEngaged.HasValue)
			{
				recorder.RehearseModeEngaged = pendingSettings.RehearseModeEngaged.Value;
			}

			pendingSettings = null;

			return true;
		}

		private void OnSettingsChanged(LiveRecorderSettings settings)
		{
			// Reading the field once means the null check and the call see the same delegate, even
			// if Dispose clears it meanwhile.
			var handler = settingsChangedHandler;
			if (handler != null)
				handler(settings);
		}

		private void Recorder_RecorderNumberChanged(object sender, IntValueEventArgs e)
		{
			Recorder c = sender as Recorder;

			// RehearseModeEngaged stays null here, so receivers get only the number.
			OnSettingsChanged(new LiveRecorderSettings()
			{
				RecorderNumber = c.RecorderNumber
			});
		}

		private void Recorder_RehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
		{
			Recorder c = sender as Recorder;

			OnSettingsChanged(new LiveRecorderSettings()
			{
				RehearseModeEngaged = c.RehearseModeEngaged
			});
		}
		#endregion

		protected override void Dispose(bool disposing)
		{
			try
			{
				// The base Dispose runs even if destroying the recorder throws.
				if (disposing)
				{
					DestroyRecorder();
					settingsChangedHandler = null;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		SettingsChangedHandler settingsChangedHandler;

		Recorder recorder = null;
		LiveRecorderSettings pendingSettings = null;
		readonly object syncLock = new object();
		string name = string.Empty;
	}

	internal delegate void SettingsChangedHandler(LiveRecorderSettings settings);
}
