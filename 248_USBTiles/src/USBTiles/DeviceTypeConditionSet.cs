using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.FtdiComms;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.USBTiles;
using PRIRORA.UtilsLib;

namespace USBTiles
{
	/// <summary>
	/// Switch function named "Cal" that starts a fader calibration on a background task when the
	/// hardware update fires.
	/// </summary>
	class DeviceTypeConditionSet : BoolGenericFunction
	{
		private readonly TileManager _sessionInstance;
		/// <summary>
		/// Cleared while a calibration runs so repeated presses do not start a second one.
		/// </summary>
		private bool _wrapperAvailable = true;

		public DeviceTypeConditionSet(string name, AssignerRegularity regularity, int regular, int index, TileManager session)
			: base(BoolValueEventArgs.False, false)
		{
			SetFunctions(
				new SwitchGenericAssignerFunction(name, regularity, regular, index, new[] {"Cal"}, this),
				new NoGenericStorage(this),
				new NoGenericGrouping(this));
			_sessionInstance = session;
		}

		readonly static SeverityTraceSource Trace = new SeverityTraceSource("CalibrateFadersSwitchFunction", SourceLevels.Information);

		protected override void UpdateHardware()
		{
			StatusBar.SendMessage(new DebugMsgEventArgs("Calibrating faders.", MsgAssignerArgs.StatusMessageDuration.Medium));
			Trace.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");
			if(_wrapperAvailable)
			{
				_wrapperAvailable = false;
				// Calibration runs off the calling thread so the hardware update returns at once.
				Task.Run(Do);
			}

		}

		private void Do()
		{
			try
			{
				// Needed for debugging to set thread name.
				ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");

				// Redetection is prompted after calibration, so the device list is refreshed once
				// the faders are done.
				_sessionInstance.CalibrateFaders();
				FtdiDeviceDetection.PromptRedetection();
				
				// Only reached when calibration and redetection both succeed; after an exception
				// the catch below sets it, so later presses can start a new calibration.
				_wrapperAvailable = true;
			}
			catch(Exception e)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", e);
				_wrapperAvailable = true;
			}
			finally
			{
				// Needed for debugging to clear thread name.
				ThreadManager.ClearDebugName();
			}
		}
	}
}
