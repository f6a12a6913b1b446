/*
 * Update function for one external 051 card position. On input it passes its progress callback and
 * the scope's card index, firmware path, current version and required version to
 * External051CardFirmwareUpdater.DoUpdate. When DoUpdate returns false, it traces a warning.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
	internal sealed class QueueResolver : AssignerFunction
	{
		private readonly PartitionScope lockCache;
		private static readonly SeverityTraceSource parentCaption = new SeverityTraceSource("External051CardUpdateFunction", System.Diagnostics.SourceLevels.Information);

		/// <summary>
		/// Registered per port through ToRegular with the scope's port index, and indexed by card
		/// position (Upper 1, Lower 2).
		/// </summary>
		public QueueResolver(PartitionScope lockCache)
			: base("External051CardFirmwareUpdate", AssignerRegularity.Make_011, AssignerRegularityHelper.ToRegular(AssignerRegularity.Make_011, lockCache.BlacklightPortIndex), (int)lockCache.CardIndex, DisplayAs.EventListUpdateFn, null, InputValidity.NonRetriggerTrue, OutputValidity.None, DisplayUnits.None, LedColourType.Static, true)
		{
			this.lockCache = lockCache;
		}

		protected override void Input(ValueEventArgs e)
		{
			parentCaption.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "User requested external 051 card firmware update.");

			// Values are read when input arrives, so they reflect the latest EditTextFile call on
			// the scope.
			if (!External051CardFirmwareUpdater.DoUpdate(DeployControl, (int)lockCache.CardIndex, lockCache.FullFilePath, lockCache.CurrentVersion, lockCache.RequiredVersion))
			{
				parentCaption.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Ignoring request as another update is in progress.");
			}
		}

		private void DeployControl(bool checkpoint, string presetSet, int passwordInfo)
		{
			SendToDisplays(new ProgressPopupValueEventArgs(checkpoint, presetSet, passwordInfo));
		}
	}
}
