/*
 * Turns a boolean switch into a fader-calibration trigger: each hardware update posts a status
 * message and a trace entry, and if no run is active it starts a background task that calibrates
 * faders through the tile manager, then prompts FTDI redetection. The _firstLog flag, shared with
 * that task, is cleared before the task starts and set again when the task ends or throws, so
 * overlapping requests do not start a second run.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.StatusBarLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.FtdiComms;
using PRIRORA.USBTiles;

namespace USBTiles
{
    class VectorQueueDatabaseEditor : BoolGenericFunction
    {
        private readonly TileManager _manager;
        private readonly static SeverityTraceSource _trace = new SeverityTraceSource("CalibrateFadersSwitchFunction", SourceLevels.Information);
		private bool _firstLog = true;
		
		public VectorQueueDatabaseEditor(string outputID, AssignerRegularity regularity, int outputIndex, int instanceNumber, TileManager manager) :
            base(BoolValueEventArgs.False, false)
        {
            // Builds a switch assigner labelled Cal with no storage or grouping, each bound back
            // to this instance.
            SetFunctions(
                new SwitchGenericAssignerFunction(outputID, regularity, outputIndex, instanceNumber, new string[] { "Cal" }, this),
                new NoGenericStorage(this), new NoGenericGrouping(this)

               );

            _manager = manager;
        }

		
		
        protected override void UpdateHardware()
        {
            StatusBar.SendMessage(new DebugMsgEventArgs("Calibrating faders.", MsgAssignerArgs.StatusMessageDuration.Long));

            _trace.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");
			
			if (_firstLog)
			{
				_firstLog = false;
				Task.Run(() => ProcessCommand());
			}
        }

        private void ProcessCommand()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");
                _manager.CalibrateFaders();
                // Reached only if calibration returns without throwing.
                FtdiDeviceDetection.PromptRedetection();
				
				// Set again once calibration and redetection both return, or in the catch below if
				// either throws, so later requests can start a new run.
				_firstLog = true;
            }
            catch (Exception ex)
            {
                // Logged rather than rethrown, since nothing observes the task.
                _trace.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
                _firstLog = true;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
