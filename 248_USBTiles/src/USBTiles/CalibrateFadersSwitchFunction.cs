/*
 * Lets a switch start fader calibration on the tile manager without blocking the caller. Each
 * UpdateHardware call posts a long status message and an information trace, then starts
 * RunCalibration on a thread-pool task only if no run is in progress. The task calibrates, prompts
 * device redetection, and sets the idle flag back on both the success and error paths.
 */
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.StatusBarLib;
using PRIRORA.USBTiles;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    class CalibrateFadersSwitchFunction : BoolGenericFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CalibrateFadersSwitchFunction", SourceLevels.Information);
        private readonly TileManager tileManager;
        /// <summary>
        /// Cleared when a run starts and set again by the background task, so a later press can
        /// start another run.
        /// </summary>
        private bool calibrationIdle = true;

        public CalibrateFadersSwitchFunction(string functionName, AssignerRegularity regularity, int index, int subIndex, TileManager manager)
            : base(BoolValueEventArgs.False, false)
        {
            // The assigner gets the single label "Cal", with no storage and no grouping.
            SetFunctions(new SwitchGenericAssignerFunction(functionName, regularity, index, subIndex, new string[] { "Cal" }, this),
                  new NoGenericStorage(this), new NoGenericGrouping(this));
            tileManager = manager;
        }

        protected override void UpdateHardware()
        {
            StatusBar.SendMessage(new DebugMsgEventArgs("Calibrating faders.", MsgAssignerArgs.StatusMessageDuration.Long));
            trace.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");

            // A press during a run still shows the message and trace but starts nothing.
            if (calibrationIdle)
            {
                calibrationIdle = false;
                Task.Run(RunCalibration);
            }
        }

        void RunCalibration()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");
                tileManager.CalibrateFaders();
                // Redetection is prompted only after CalibrateFaders returns without throwing.
                PriroraDeviceDetector.PromptRedetection("Fader calibration");
                calibrationIdle = true;
            }
            catch (System.Exception x)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", x);
                calibrationIdle = true;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
