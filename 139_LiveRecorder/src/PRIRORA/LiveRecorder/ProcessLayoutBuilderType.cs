/*
 * Owns at most one Recorder behind a lock and keeps its name and any settings that arrive before
 * it exists. It reports changes through a SolutionDictionaryBuilderType callback.
 * CleanVectorAndClearCommand creates the recorder and applies queued settings, and
 * ResolveStubAndClearCommand disposes it. Recorder events are forwarded as partial settings that
 * carry only the changed field.
 */
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.LiveRecorder
{
	internal class ProcessLayoutBuilderType : HardwareObject
	{
		private readonly object syncRoot = new object();
		private string recorderName = string.Empty;

		private SolutionDictionaryBuilderType settingsChanged;
		private Recorder recorder;

		private LiveRecorderSettings pendingSettings;


		public ProcessLayoutBuilderType(SolutionDictionaryBuilderType settingsChanged) => this.settingsChanged = settingsChanged;


		public void CleanVectorAndClearCommand(Recorder.Factory recorderFactory, IProvidesRecorderIO recorderIO)
		{
			lock (syncRoot)
			{
				// While a recorder exists, repeated calls do nothing.
				if (recorder != null)
					return;

				recorder = recorderFactory.BuildRecorder(recorderIO);

				recorder.Name = recorderName;

				// Queued settings are applied before the handlers are attached, so applying them
				// raises no change notifications.
				ApplyPendingSettings();

				recorder.RecorderNumberChanged += OnRecorderNumberChanged;
				recorder.RehearseModeEngagedChanged += OnRehearseModeEngagedChanged;
			}

			// Outside the lock, subscribers receive the full current settings.
			RaiseSettingsChanged(BatchBuildSolutionAndClearCommand());
		}

		public void ResolveStubAndClearCommand()
		{
			lock (syncRoot)
			{
				pendingSettings = null;

				if (recorder == null)
					return;

				recorder.Dispose();
				recorder = null;
			}
		}

		public void UnregisterPageAndClearCommand(string name)
		{
			// The name is kept even when no recorder exists, so a later creation picks it up.
			recorderName = name;

			lock (syncRoot)
			{
				if (recorder != null)
					recorder.Name = recorderName;
			}
		}

		public LiveRecorderSettings BatchBuildSolutionAndClearCommand()
		{
			lock (syncRoot)
				return recorder == null
					? null
					: new LiveRecorderSettings
					{
						RecorderNumber = recorder.RecorderNumber,
						RehearseModeEngaged = recorder.RehearseModeEngaged
					};
		}

		public bool CloneToolbarAndClearCommand(LiveRecorderSettings settings)
		{
			lock (syncRoot)
			{
				pendingSettings = settings;
				// This returns false when no recorder exists; the settings stay queued until
				// creation.
				return ApplyPendingSettings();
			}
		}

		private bool ApplyPendingSettings()
		{
			if (recorder == null || pendingSettings == null)
				return false;

			// Only fields with values are applied, so partial settings leave the other properties
			// unchanged.
			if (pendingSettings.RecorderNumber.HasValue)
				recorder.RecorderNumber = pendingSettings.RecorderNumber.Value;

			if (pendingSettings.RehearseModeEngaged.HasValue)
				recorder.RehearseModeEngaged = pendingSettings.RehearseModeEngaged.Value;

			pendingSettings = null;

			return true;
		}

		private void RaiseSettingsChanged(LiveRecorderSettings settings)
		{
			settingsChanged?.Invoke(settings);
		}

		private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
		{
			Recorder changedRecorder = sender as Recorder;

			RaiseSettingsChanged(new LiveRecorderSettings {RecorderNumber = changedRecorder.RecorderNumber});
		}

		private void OnRehearseModeEngagedChanged(object sender, BoolValueEventArgs e)
		{
			Recorder changedRecorder = sender as Recorder;

			RaiseSettingsChanged(new LiveRecorderSettings {RehearseModeEngaged = changedRecorder.RehearseModeEngaged});

		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					// This disposes the recorder and drops queued settings. Clearing the callback
					// stops further notifications.
					ResolveStubAndClearCommand();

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
