/*
 * Puts fader calibration onto a settable switch without storage or grouping. Setting the switch
 * posts a status message and logs the request, then starts calibration on a thread-pool task
 * unless one is already running. The task calibrates the faders, prompts device re-detection and
 * then allows a new calibration again, whether or not an exception was thrown.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.StatusBarLib;
using PRIRORA.USBTiles;
using PRIRORA.UtilsLib;


namespace USBTiles
{
    /// <summary>
    /// A function to force surface recalibration.
    /// This takes a non-settable function and places it onto a settable button.
    /// </summary>
    internal class CalibrateFadersSwitchFunction :
        BoolGenericFunction
    {
        private readonly TileManager tileManager;

        /// <summary>
        /// Cleared when a calibration starts and set again by PerformCalibration, so repeated
        /// presses during a run start nothing new.
        /// </summary>
        private bool calibrationAllowed = true;

        public CalibrateFadersSwitchFunction(string name, AssignerRegularity regularity, int regular, int index, TileManager tileManager)
            : base(BoolValueEventArgs.False, false)
        {
            base.SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, regular, index, new[] {"Cal"}, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));

            this.tileManager = tileManager;
        }

        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("CalibrateFadersSwitchFunction", SourceLevels.Information);

        /// <summary>
        /// The status message and log entry are produced on every press, including presses ignored
        /// because a calibration is already running.
        /// </summary>
        protected override void UpdateHardware()
        {
            // Switch has been set.
            StatusBar.SendMessage(new DebugMsgEventArgs("Calibrating faders.", MsgAssignerArgs.StatusMessageDuration.Long));
            Logger.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");

            // Only start a calibration when none is already running.
            if (calibrationAllowed)
            {
                // Cleared before the task starts, so a second press arriving while the task is
                // being scheduled is already refused.
                calibrationAllowed = false;
                var unused = Task.Run(new Action(PerformCalibration));
            }
        }

        private void PerformCalibration()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");
                tileManager.CalibrateFaders();
                PriroraDeviceDetector.PromptRedetection("Fader calibration");
                // Re-detection runs before the flag is reset; if either call throws, the catch
                // below resets it instead, so calibration is never left blocked.
                calibrationAllowed = true;
            }
            catch (System.Exception ex)
            {
                Logger.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
                calibrationAllowed = true;
            }
            finally
            {
                // The debug name is cleared on every path, including after an exception.
                ThreadManager.ClearDebugName();
            }
        }
    }
}
