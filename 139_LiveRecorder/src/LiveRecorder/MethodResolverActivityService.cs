/*
 * Holds at most one recorder for a host behind a lock and relays the recorder's number and
 * rehearse-mode state to a settings callback. Settings applied before a recorder exists are kept
 * as pending and pushed into it when CreateRecorder builds it. DestroyRecorder drops both the
 * recorder and any pending settings. Change notifications carry only the field that changed, while
 * creation reports the full settings.
 */
using PRIRORA.IODevice;
using PRIRORA.LiveRecorder;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;

namespace LiveRecorder
{
	internal delegate void RecorderSettingsHandler (LiveRecorderSettings settings);

	internal class RecorderHost : HardwareObject
	{
		private RecorderSettingsHandler settingsChanged;
		private Recorder recorder;
		private LiveRecorderSettings pendingSettings;
		private readonly object syncRoot = new object ();
		private string name = string.Empty;

		public RecorderHost (RecorderSettingsHandler settingsChanged)
		{
			this.settingsChanged = settingsChanged;
		}

		/// <summary>
		/// A call while a recorder already exists is ignored. The full settings are raised only
		/// after the lock is released, so the handler never runs while syncRoot is held.
		/// </summary>
		public void CreateRecorder (Recorder.Factory factory, IProvidesRecorderIO recorderIO)
		{
			lock (syncRoot)
			{
				if (recorder != null)
				{
					return;
				}
				recorder = factory.BuildRecorder (recorderIO);
				recorder.Name = name;
				ApplyPendingSettings ();
				recorder.RecorderNumberChanged += OnRecorderNumberChanged;
				recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
			}
			RaiseSettingsChanged (GetSettings ());
		}

		public void DestroyRecorder ()
		{
			lock (syncRoot)
			{
				pendingSettings = null;
				if (recorder == null)
				{
					return;
				}
				recorder.Dispose ();
				recorder = null;
			}
		}

		public void SetName (string newName)
		{
			name = newName;
			lock (syncRoot)
			{
				if (recorder != null)
				{
					recorder.Name = name;
				}
			}
		}

		public LiveRecorderSettings GetSettings ()
		{
			lock (syncRoot)
			{
				return (recorder == null) ? null : new LiveRecorderSettings
				{
					RecorderNumber = new int? (recorder.RecorderNumber),
					RehearseModeEngaged = new bool? (recorder.RehearseModeEngaged)
				};
			}
		}

		/// <summary>
		/// Returns false when no recorder exists yet. The settings then stay pending until the next
		/// CreateRecorder, and they replace any earlier pending value.
		/// </summary>
		public bool ApplySettings (LiveRecorderSettings settings)
		{
			lock (syncRoot)
			{
				pendingSettings = settings;
				return ApplyPendingSettings ();
			}
		}

		/// <summary>
		/// Callers must hold syncRoot. Only fields that have values are copied, so settings holding
		/// just RehearseModeEngaged leave RecorderNumber unchanged. The pending settings are
		/// cleared once they are applied.
		/// </summary>
		private bool ApplyPendingSettings ()
		{
			if (recorder == null || pendingSettings == null)
			{
				return false;
			}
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

		private void RaiseSettingsChanged (LiveRecorderSettings settings)
		{
			// Copying the delegate first makes the null check and the call use the same instance,
			// even if Dispose clears the field in between.
			RecorderSettingsHandler handler = settingsChanged;
			if (handler != null)
			{
				handler (settings);
			}
		}

		private void OnRecorderNumberChanged (object sender, IntValueEventArgs e)
		{
			var senderRecorder = sender as Recorder;
			RaiseSettingsChanged (
				new LiveRecorderSettings
				{
					RecorderNumber = new int? (senderRecorder.RecorderNumber)
				});
		}

		private void OnRehearseModeEngagedChanged (object sender, BoolValueEventArgs e)
		{
			var senderRecorder = sender as Recorder;
			RaiseSettingsChanged (
				new LiveRecorderSettings
				{
					RehearseModeEngaged = new bool? (senderRecorder.RehearseModeEngaged)
				});
		}

		protected override void Dispose (bool disposing)
		{
			try
			{
				if (disposing)
				{
					DestroyRecorder ();
					settingsChanged = null;
				}
			}
			finally
			{
				base.Dispose (disposing);
			}
		}
	}
}
