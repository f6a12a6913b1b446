/*
 * A boolean switch that starts fader calibration on a background task each time its hardware
 * update runs, unless a calibration is already in progress. The constructor wires in a switch
 * assigner labelled "Cal", with no storage and no grouping. The canCalibrate flag is shared
 * between the calling thread and the task. It is cleared before the task starts and set again when
 * the task ends. After a successful calibration, device redetection is prompted.
 */
using System;
using PRIRORA.StatusBarLib;
using PRIRORA.ValdaRio;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.USBTiles;
    using System.Diagnostics;
    using System.Threading.Tasks;

    /// <summary>
    /// This is a BoolGenericFunction that controls fader calibration in USBTiles.
    /// </summary>
    class EditorManagerPartitionOptions : BoolGenericFunction
    {
        private readonly TileManager tileManager;
        private static readonly SeverityTraceSource traceSource
            = new SeverityTraceSource("CalibrateFadersSwitchFunction", SourceLevels.Information);
        /// <summary>
        /// Starts true, so the first request always calibrates.
        /// </summary>
        private bool canCalibrate = true;

        public EditorManagerPartitionOptions(string activeSession, AssignerRegularity parentLock, int optionsCache, int managerCollection, TileManager tileManager)
            : base(BoolValueEventArgs.False, false)
        {
            this.SetFunctions(
                new SwitchGenericAssignerFunction(activeSession, parentLock, optionsCache, managerCollection, new[] { "Cal" }, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
            this.tileManager = tileManager;
        }

        protected override void UpdateHardware()
        {
            // The message and trace are emitted on every call, even when the request is ignored
            // because a calibration is running.
            StatusBar.SendMessage(new DebugMsgEventArgs("Calibrating faders.", MsgAssignerArgs.StatusMessageDuration.Long));
            traceSource.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");
            if (this.canCalibrate) // prevent recalibration of faders if already calibrating
            {
                // Cleared before the task is queued, so a repeat call arriving before the task
                // starts is already refused.
                this.canCalibrate = false;
                Task.Run(new Action(this.CalibrateFaders));
            }
        }
        
        private void CalibrateFaders()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");
                tileManager.CalibrateFaders();
                // Reached only if calibration did not throw.
                PriroraDeviceDetector.PromptRedetection("Fader calibration");
                // Another request can start a calibration once calibration and redetection
                // have finished, whether or not they threw.
                this.canCalibrate = true;
            }
            catch (Exception ex)
            {
                // Logging the exception here keeps it from faulting the unobserved task.
                traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
                this.canCalibrate = true;
            }
            finally
            {
                // Runs on every exit path, including exceptions.
                ThreadManager.ClearDebugName();
            }
        }
    }
}
