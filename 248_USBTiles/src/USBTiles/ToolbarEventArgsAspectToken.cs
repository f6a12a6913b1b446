using System;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace USBTiles
{
	internal class ToolbarEventArgsAspectToken : DomainContext
	{
		private readonly BuilderSettingsAspectToken firstNames;

		private bool urlHandle = true;

		public ToolbarEventArgsAspectToken( string queryID, AssignerRegularity activeFont, int sessionCache, int uriHandle, BuilderSettingsAspectToken pathCache )
			: base( BoolValueEventArgs.False )
		{
			// The control named "Cal" is the fader calibration switch.
			HidePlugin( new QueueScope( queryID, activeFont, sessionCache, uriHandle, new[] { "Cal" }, this ), new StoreContext( this ), new ControlScope( this ) );

			firstNames = pathCache;
		} // Constructor

		private static readonly SeverityTraceSource filterHandle = new SeverityTraceSource( "CalibrateFadersSwitchFunction", true );

		#region Private methods

		/// <summary>
		/// Device is removed so update hardware on a different thread.
		/// </summary>
		protected override void UpdateHardware()
		{
			// The flag guards against a second calibration run starting before the first one
			// finishes; it starts true, so the first call runs, and is set again when the run ends.
			if ( urlHandle )
			{
				urlHandle = false;
				// The work runs on a task so hardware calls do not block the caller.
				System.Threading.Tasks.Task.Factory.StartNew( ClearCommand );
			}
		} // UpdateHardware
		private void ClearCommand()
		{
			try
			{
				CommandTableAspectToken.UncheckRegistry( "CalibrateFadersSwitchFunction" );
				firstNames.SaveAspect();
				firstNames.DetachProject();
			}
			catch ( Exception exception )
			{
				filterHandle.TraceEvent( System.Diagnostics.TraceEventType.Error, 00, "UpdateHardware: {0}", exception );
			}
			finally
			{
				// Always runs, so the device is shown again even if calibration fails.
				CommandTableAspectToken.ShowDevice();
				urlHandle = true;
			}
		} // ClearCommand

		#endregion Private methods
	} // class ToolbarEventArgsAspectToken
} // namespace
