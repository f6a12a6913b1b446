/*
 * Owns at most one Recorder, which is built from a factory on the first call, and keeps its name
 * and settings in step with outside calls. Settings that arrive before the recorder exists wait in
 * pendingSettings and are applied when it is built. Changes the recorder reports are passed on
 * through the settingsChanged delegate as partial LiveRecorderSettings. syncRoot guards the
 * recorder and pending state.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;

namespace PRIRORA.LiveRecorder
{
	internal class ProjectContextDirectoryManager : HardwareObject
	{
		private NetworkTableDirectoryManager settingsChanged;

		private Recorder recorder;

		private LiveRecorderSettings pendingSettings;

		private readonly object syncRoot = new object();

		private string recorderName = string.Empty;

		public ProjectContextDirectoryManager(NetworkTableDirectoryManager settingsChangedHandler)
		{
			settingsChanged = settingsChangedHandler;
		}

		public void CheckReferenceAndReplaceDomain(Recorder.Factory factory, IProvidesRecorderIO recorderIO)
		{
			lock (syncRoot)
			{
				// While a recorder already exists, later calls do nothing, so the factory and IO
				// passed to them are ignored.
				if (recorder != null)
				{
					return;
				}
				recorder = factory.BuildRecorder(recorderIO);
				recorder.Name = recorderName;
				// Pending settings are applied before the handlers are attached, so applying them
				// raises no change events. The full snapshot raised after the lock covers those
				// settings instead.
				ApplyPendingSettings();
				recorder.RecorderNumberChanged += OnRecorderNumberChanged;
				recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
			}
			RaiseSettingsChanged(AllocateActionAndReplaceDomain());
		}

		public void ConnectBuilderAndReplaceDomain()
		{
			lock (syncRoot)
			{
				// Pending settings are cleared first, so settings queued before a teardown are not
				// carried over to the next recorder.
				pendingSettings = null;
				if (recorder == null)
				{
					return;
				}
				recorder.Dispose();
				recorder = null;
			}
		}

		public void DeployTextFileAndReplaceDomain(string name)
		{
			recorderName = name;
			lock (syncRoot)
			{
				if (recorder != null)
				{
					recorder.Name = recorderName;
				}
			}
		}

		public LiveRecorderSettings AllocateActionAndReplaceDomain()
		{
			lock (syncRoot)
			{
				LiveRecorderSettings liveRecorderSettings;
				if (recorder == null)
				{
					liveRecorderSettings = null;
				}
				else
				{
					liveRecorderSettings = new LiveRecorderSettings();
					liveRecorderSettings.RecorderNumber = recorder.RecorderNumber;
					liveRecorderSettings.RehearseModeEngaged = recorder.RehearseModeEngaged;
				}
				return liveRecorderSettings;
			}
		}

		public bool EditPluginAndReplaceDomain(LiveRecorderSettings settings)
		{
			lock (syncRoot)
			{
				// Returns false when there is no recorder yet. The settings then wait here and
				// replace any earlier pending value.
				pendingSettings = settings;
				return ApplyPendingSettings();
			}
		}

		private bool ApplyPendingSettings()
		{
			if (recorder == null || pendingSettings == null)
			{
				return false;
			}
			// Only fields that have a value are applied, so a partial settings object leaves the
			// recorder's other values unchanged.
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

		private void RaiseSettingsChanged(LiveRecorderSettings settings)
		{
			NetworkTableDirectoryManager handler = settingsChanged;
			if (handler == null)
			{
				return;
			}
			handler(settings);
		}

		private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
		{
			Recorder changedRecorder = sender as Recorder;
			RaiseSettingsChanged(new LiveRecorderSettings
			{
				RecorderNumber = changedRecorder.RecorderNumber
			});
		}

		private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
		{
			Recorder changedRecorder = sender as Recorder;
			RaiseSettingsChanged(new LiveRecorderSettings
			{
				RehearseModeEngaged = changedRecorder.RehearseModeEngaged
			});
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// Tears down the recorder and drops the handler, so no later notification
					// reaches the old callback.
					ConnectBuilderAndReplaceDomain();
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
