/*
 * A boolean switch labelled "Cal" that, each time its hardware update runs, posts a status
 * message, traces the request and starts fader calibration followed by a tile search on a
 * background task. The isRebuilding flag gates new runs. It is cleared before the task starts and
 * set again when the task ends, whether it succeeds or fails. Requests that arrive while a run is
 * in progress only post the message and trace.
 */
namespace USBTiles
{
    using System;
    using System.Diagnostics;
    using System.Threading.Tasks;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.NetworkTypes;

    using PRIRORA.Severity;

    using PRIRORA.StatusBarLib;

    using PRIRORA.USBTiles;

    using PRIRORA.UtilsLib;

    internal class BookmarkOptionsConditionInfo : BoolGenericFunction
    {
        private static readonly SeverityTraceSource CalibrateFadersSwitchFunctionTraceSource
            = new SeverityTraceSource("CalibrateFadersSwitchFunction", SourceLevels.Information);

        private readonly TileManager syncObject;
        /// <summary>
        /// Starts true so that the first request launches a run.
        /// </summary>
        private bool isRebuilding = true;

        public BookmarkOptionsConditionInfo(
            string addinName,
            AssignerRegularity recordStartDirection,
            int inputPriority,
            int inputFunctionIndex,
            TileManager syncObject)
            : base(BoolValueEventArgs.False, false)
        {
            // Wires a switch assigner with no storage and no grouping, so the function holds no
            // persisted value.
            this.SetFunctions(
                new SwitchGenericAssignerFunction(
                    addinName,
                    recordStartDirection,
                    inputPriority,
                    inputFunctionIndex,
                    new[] { "Cal" },
                    this),
                new NoGenericStorage(this),
                new NoGenericGrouping(this));
            this.syncObject = syncObject;
        }

        protected override void UpdateHardware()
        {
            StatusBar.SendMessage(new DebugMsgEventArgs("Calibrating faders.", StatusMessageDuration.Standard));
            CalibrateFadersSwitchFunctionTraceSource.TraceEvent(
                TraceEventType.Information,
                0,
                "User requested fader calibration");
            if (this.isRebuilding)
            {
                this.isRebuilding = false;
                // Running on the thread pool lets UpdateHardware return without waiting for
                // calibration and the tile search.
                Task.Run(() => this.RebuildAddin());
            }
        }

        private void RebuildAddin()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");
                // Calibration comes before the tile search; if either throws, the catch below logs
                // the exception instead of letting it escape the task.
                this.syncObject.CalibrateFaders();
                this.syncObject.SearchForTiles();
                this.isRebuilding = true;
            }
            catch (Exception ex)
            {
                CalibrateFadersSwitchFunctionTraceSource.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "UpdateHardware: {0}",
                    ex);
                // Resetting the flag here as well means a failed run does not block later
                // requests.
                this.isRebuilding = true;
            }
            finally
            {
                // Clears the debug name on every path so the thread-pool thread does not keep it.
                ThreadManager.ClearDebugName();
            }
        }
    }
}
