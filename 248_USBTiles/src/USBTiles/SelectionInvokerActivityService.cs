/*
 * Switch function labelled "Cal" that runs fader calibration on a background task. UpdateHardware
 * posts a status message and a trace, then starts the task only if no run is active. The task
 * calibrates the faders, searches for tiles and then allows a later run.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.USBTiles;
using PRIRORA.UtilsLib;

namespace USBTiles
{
    /// <summary>
    ///     Represents a switch assigner function for calibrating faders.
    /// </summary>
    internal class SelectionInvokerActivityService : BoolGenericFunction
    {
        /// <summary>
        /// Within the constructor, the parameter of the same name hides this static field.
        /// </summary>
        private static readonly SeverityTraceSource containerInstance =
            new SeverityTraceSource("CalibrateFadersSwitchFunction", SourceLevels.Information);

        private readonly TileManager namePositionAndmanagerList;
        /// <summary>
        /// True when no calibration run is active, so UpdateHardware may start one.
        /// </summary>
        private bool nextPathAndmanagerList = true;

        public SelectionInvokerActivityService(string categoryHeader,
            AssignerRegularity containerInstance, int logCount, int versionAvailable,
            TileManager managerList)
            : base(BoolValueEventArgs.False, false)
        {
            // A switch assigner with the single label "Cal", with no storage or grouping
            // behaviour.
            SetFunctions(
                new SwitchGenericAssignerFunction(categoryHeader, containerInstance, logCount, versionAvailable, new[]
                {
                    "Cal"
                }, this), new NoGenericStorage(this), new NoGenericGrouping(this));
            namePositionAndmanagerList = managerList;
        }

        /// <summary>
        ///     Update the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // The message and trace go out on every call, even when a run is already active and
            // none starts.
            StatusBar.SendMessage(new DebugMsgEventArgs("Calibrating faders.",
                MsgAssignerArgs.StatusMessageDuration.Normal));
            containerInstance.TraceEvent(TraceEventType.Information, 0,
                "User requested fader calibration");
            if (nextPathAndmanagerList)
            {
                nextPathAndmanagerList = false;
                // Calibration runs off the calling thread, so UpdateHardware returns without
                // waiting.
                Task.Run(new Action(RemoveDirectoryAndClonePane));
            }
        }

        private void RemoveDirectoryAndClonePane()
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CalibrateFadersSwitchFunction");
                namePositionAndmanagerList.CalibrateFaders();
                // Tiles are searched only after calibration returns without throwing.
                namePositionAndmanagerList.SearchForTiles();
                // The flag is reset here on success and in the catch below after an exception, so
                // a later request can start a new run.
                nextPathAndmanagerList = true;
            }
            catch (Exception ex)
            {
                // A failure from either step is logged with the exception's details, not rethrown
                // from the task.
                containerInstance.TraceEvent(TraceEventType.Error, 0, "UpdateHardware: {0}", ex);
                nextPathAndmanagerList = true;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
