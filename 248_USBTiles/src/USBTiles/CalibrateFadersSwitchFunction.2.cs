/*
 * Offers a switch that starts fader calibration on the tile manager in the background: each switch
 * update posts a status message and a trace, then starts a task only when no earlier calibration
 * is still running, and the task asks for device redetection after calibrating.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.ValdaRio;
using PRIRORA.StatusBarLib;
using PRIRORA.USBTiles;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    internal class CalibrateFadersSwitchFunction : BoolGenericFunction
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CalibrateFadersSwitchFunction", SourceLevels.Information);
        readonly TileManager m_tileManager;
        /// <summary>
        /// Cleared when a calibration task starts and set again when it ends, so presses during a
        /// running calibration start no second task.
        /// </summary>
        bool allowUpdateHardware = true;

        public CalibrateFadersSwitchFunction (string name, AssignerRegularity regularity, int regular, int index, TileManager tileManager)
            : base(BoolValueEventArgs.False, false)
        {
            // The switch is labelled "Cal" and the function keeps no stored value and no grouping.
            SetFunctions(new SwitchGenericAssignerFunction (name, regularity, regular, index, new [] {"Cal"}, this),
                new NoGenericStorage (this), new NoGenericGrouping (this));

            m_tileManager = tileManager;
        }

        protected override void UpdateHardware()
        {
            StatusBar.SendMessage(new DebugMsgEventArgs("Calibrating faders.", MsgAssignerArgs.StatusMessageDuration.Long));
            trace.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");

            if (allowUpdateHardware)
            {
                allowUpdateHardware = false;
                Task.Run(TaskRun);
            }
        }

        private void TaskRun()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");


                m_tileManager.CalibrateFaders();

                PriroraDeviceDetector.PromptRedetection();

                // This is reached only on success; the catch below also sets the flag again, so a
                // failed calibration does not stop later requests from starting another one.
                allowUpdateHardware = true;
            }
            catch (Exception ex)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
                allowUpdateHardware = true;
            }
            finally
            {
                // Clearing the debug name in finally runs on both the success and the failure
                // path.
                ThreadManager.ClearDebugName();
            }
        }
    }
}
