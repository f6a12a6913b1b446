/*
 * Acts as a boolean switch function that, on each hardware update, posts a status message and
 * starts fader calibration through the tile manager on a background task, followed by a prompt to
 * redetect devices. A switch assigner labelled "Cal" drives it, with no storage or grouping.
 * m_apply lets only one calibration run at a time.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ValdaRio;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace USBTiles
{
    class BookmarkOptionsReferenceToken : BoolGenericFunction
    {
        private readonly PRIRORA.USBTiles.TileManager m_tileManager;

        /// <summary>
        /// True while no calibration task is running; UpdateHardware clears it and Save sets it
        /// again when it finishes.
        /// </summary>
        private bool m_apply = true;
        private static readonly SeverityTraceSource m_trace = new SeverityTraceSource(
            "CalibrateFadersSwitchFunction", SourceLevels.Information);

        public BookmarkOptionsReferenceToken(string assignerName, AssignerRegularity regularity, int index,
            int function, PRIRORA.USBTiles.TileManager tileManager)
            : base(BoolValueEventArgs.False, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(assignerName, regularity, index, function, validityLabels: new[] { "Cal" }, function: this),
                new NoGenericStorage(this), new NoGenericGrouping(this));

            m_tileManager = tileManager;
        }

        protected override void UpdateHardware()
        {
            StatusBar.SendMessage(new DebugMsgEventArgs("Calibrating faders.", MsgAssignerArgs.StatusMessageDuration.Long));

            m_trace.TraceEvent(TraceEventType.Information, 0, "User requested fader calibration");

            // Presses during a running calibration still log and post the status message but start
            // nothing.
            if (m_apply)
            {
                m_apply = false;
                // Runs on the thread pool so that UpdateHardware returns without waiting for
                // calibration.
                Task.Run(Save);
            }
        }

        private void Save()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");
                // Redetection is prompted only after CalibrateFaders returns without throwing.
                m_tileManager.CalibrateFaders();

                PriroraDeviceDetector.PromptRedetection();
                // Reached only on success; if calibration or redetection throws, the catch below
                // sets m_apply instead, so a later press can start another calibration.
                m_apply = true;
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, since nothing awaits the task.
                m_trace.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
                m_apply = true;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
