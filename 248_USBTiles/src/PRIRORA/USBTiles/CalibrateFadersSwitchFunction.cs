/*
 * Handles a boolean switch that starts fader calibration when its hardware update runs: it posts a
 * short status message, logs the request and, if no run is active, starts a background task that
 * calibrates the tile manager's faders and then searches for tiles. The isIdle flag is shared
 * between caller and task, so presses during a run only message and log. Task errors are traced,
 * not rethrown.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles
{
	internal class CalibrateFadersSwitchFunction : BoolGenericFunction
	{
		public CalibrateFadersSwitchFunction(string name, AssignerRegularity regularity, int tileNumber,
			int controlNumber, TileManager tileManager)
			: base(BoolValueEventArgs.False, false)
		{
			// The switch is labelled "Cal" and has no storage or grouping behaviour.
			SetFunctions(new SwitchGenericAssignerFunction(name, regularity, tileNumber, controlNumber,
					new[] {"Cal"}, this), new NoGenericStorage(this), new NoGenericGrouping(this));
			this.tileManager = tileManager;
		}

		protected override void UpdateHardware()
		{
			StatusBarLib.StatusBar.SendMessage(
				new DebugMsgEventArgs("Calibrating faders.", MsgAssignerArgs.StatusMessageDuration.Short));
			traceSource.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");
			// If we do not have a background thread, then start one
			if (isIdle)
			{
				// Cleared before the task is queued so a second press cannot start another run.
				isIdle = false;
				Task.Run(() =>
				{
					try
					{
						ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");
						tileManager.CalibrateFaders();
						tileManager.SearchForTiles();
					}
					catch (Exception ex)
					{
						traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
					}
					finally
					{
						// Reset in finally so a failed calibration does not leave the switch
						// permanently busy.
						isIdle = true;
						ThreadManager.ClearDebugName();
					}
				});
			}
		}

		private readonly TileManager tileManager;

		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("CalibrateFadersSwitchFunction", SourceLevels.Information);

		private bool isIdle = true;
	}
}
