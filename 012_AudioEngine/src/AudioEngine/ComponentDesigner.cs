/*
 * Assigner function that lets a user start a firmware update for one card of a DeviceScope. Its
 * identity comes from the scope's port and card index, and its input hands the scope's file path
 * and versions to External051CardFirmwareUpdater.DoUpdate with a callback that relays progress to
 * displays.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal sealed class ComponentDesigner : AssignerFunction
    {
		private readonly DeviceScope device;

		public ComponentDesigner( DeviceScope device )
			: base( "External051CardFirmwareUpdate", AssignerRegularity.It, 
					AssignerRegularityHelper.ToRegular( AssignerRegularity.It, device.BlacklightPortIndex ), (int) device.CardIndex,
						DisplayAs.FirmwareUpdate, null, InputValidity.Valid, OutputValidity.Valid )
		{
			this.device = device;
		}

		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("External051CardUpdateFunction", System.Diagnostics.SourceLevels.Information);

		protected override void Input( ValueEventArgs e )
		{
			traceSource.TraceEvent( System.Diagnostics.TraceEventType.Information, 0, "User requested external 051 card firmware update." );
			// The scope's values are read when the request arrives, so they reflect the latest
			// IncreaseSolution call; a false result is only traced and nothing reaches the
			// displays.
			if (!External051CardFirmwareUpdater.DoUpdate( ShowProgress, (Int32) device.CardIndex,
					device.FullFilePath, device.CurrentVersion, device.RequiredVersion ))
			{
				traceSource.TraceEvent( System.Diagnostics.TraceEventType.Warning, 0, "Ignoring request as another update is in progress." );
			}
		}

		private void ShowProgress( bool busy, String message, int percent = 0 )
		{
			SendToDisplays( new ProgressPopupValueEventArgs( busy, message, percent ) );
		}
	}
}
