using System;
using System.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// A command that, when executed, requests the sync external clocking status to be set or removed from a particular device
    /// </summary>
    internal sealed class DockingPaneContextDriveConverter : Command
    {
        #region Static Fields

        /// <summary>
        /// The trace source name differs from the class name, so filter traces by this string.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("SetClockingStatusSyncExternalCommand", SourceLevels.Information);

        static readonly Argument deviceNameArgument =
            new MandatoryArgument(
                "device name",
                "Exact name of the device whose clocking status sync external is to be changed.");

        static readonly Argument syncExternalState =
            new MandatoryArgument(
                "syncExt",
                "Sync External boolean state that the device is to switch to.");

        #endregion

        #region Constructors

        public DockingPaneContextDriveConverter()
        {
        }

        #endregion

        #region Instance Properties

        public override Cmd Cmd =>
            new Cmd(
                "SetClockingStatusSyncExternal",
                "Sets the clocking status sync external on a specified device.",
                Execute,
                deviceNameArgument,
                syncExternalState);

        #endregion

        #region Instance Methods

        /// <summary>
        /// Start the set clocking status sync external process.
        /// </summary>
        /// <param name="args"> The arguments for the command. Contains the name of the device whose clocking status sync external is to be changed alongside the sync external status needed. </param>
        void Execute(UserArgumentValues args)
        {
            RoutingDevice device = GetExistingDeviceFromArg(
                args);

            // The device lookup has already reported a failure, so this returns with no further
            // output.
            if (device == null)
            {
                return;
            }

            // A value that does not parse as a boolean stops the command before any request is
            // sent or traced.
            if (!args.GetBoolValueForArgument(
                    syncExternalState.Name,
                    out bool syncExternal))
            {
                return;
            }

            // The attempt is traced before the request so it is recorded even if the request then
            // fails.
            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Attempting to change the clocking status sync external of {0} to {1} via the command line.",
                device,
                syncExternal);

            ClockStatusChangeRequestResult result =
                device.ClockingStatusHandler.RequestClockingControlSetSyncExternal(syncExternal);

            // Prints "Success" or "Error" followed by the result's description.
            Console.WriteLine("{0}: {1}",
                              result.IsError() ? "Error" : "Success",
                              result.ToDescription());
        }

        #endregion
    }
}
