/*
 * A boolean switch function that, when its hardware update fires, posts a status message, logs the
 * request and runs fader calibration on a background task through the tile manager. A flag set on
 * the update path and reset by the task skips starting a new calibration while one is pending.
 * Device redetection is prompted after calibration.
 */
namespace USBTiles
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.ValdaRio;
    using PRIRORA.StatusBarLib;
    using PRIRORA.USBTiles;
    using PRIRORA.UtilsLib;

    class ToolbarTreeToolbarProvider : BoolGenericFunction
    {
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "CalibrateFadersSwitchFunction",
            SourceLevels.Information);

        readonly TileManager tileManager;
        bool calibrationAvailable = true;

        public ToolbarTreeToolbarProvider(
            string name,
            AssignerRegularity regularity,
            int assignerId,
            int assignerIndex,
            TileManager manager)
            : base(BoolValueEventArgs.False, false)
        {
            // Registers a switch assigner with a single label, and no storage or grouping
            // behaviour, all bound to this instance.
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, assignerId, assignerIndex, new string[] { "Cal" }, this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));

            tileManager = manager;
        }

        protected override void UpdateHardware()
        {
            StatusBar.SendMessage(new DebugMsgEventArgs(
                "Calibrating faders.",
                MsgAssignerArgs.StatusMessageDuration.Proper));

            traceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "User requested fader calibration");

            // Requests arriving while a run is pending still post the message and trace, but start
            // no second task.
            if (calibrationAvailable)
            {
                calibrationAvailable = false;
                Task.Run(CalibrateFaders);
            }
        }

        void CalibrateFaders()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");
                tileManager.CalibrateFaders();
                // Reached only when calibration returns without throwing.
                PriroraDeviceDetector.PromptRedetection();
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
            }
            finally
            {
                // Reset in finally so a failed calibration does not block later requests.
                calibrationAvailable = true;
                ThreadManager.ClearDebugName();
            }
        }
    }
}
