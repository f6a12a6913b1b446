/*
 * Defines SetClockingStatusSyncExternal, which resolves the device, parses a boolean sync-external
 * value and traces the attempt. It then passes the value to the device's clocking status handler.
 * The result the handler returns is printed at once, labelled "Error" or "Success" and followed by
 * its description.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Changes the sync external state of a clock.
    /// </summary>
    internal sealed class SetClockingStatusSyncExternalCommand : Command
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("SetClockingStatusSyncExternalCommand", SourceLevels.Information);

        /// <summary>
        /// Supplies the help text for the device argument of this command.
        /// </summary>
        private static readonly Argument DeviceNameArg = new MandatoryArgument("device name",
            "Exact name of the device whose clocking status sync external is to be changed.");

        private static readonly Argument SyncExternalArg = new MandatoryArgument("syncExt",
            "Sync External boolean state that the device is to switch to.");

        /// <summary>
        ///     Gets the command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SetClockingStatusSyncExternal",
                    "Sets the clocking status sync external on a specified device.", Execute, DeviceNameArg,
                    SyncExternalArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            if (device == null) return;

            bool syncExternal;
            // A value that does not parse as a boolean ends the command before any request is
            // made.
            if (!args.GetBoolValueForArgument(SyncExternalArg.Name, out syncExternal)) return;

            // Traced at Information level, which the source's Information setting lets through, so
            // each attempt is recorded before the request.
            Trace.TraceEvent(TraceEventType.Information, 0,
                "Attempting to change the clocking status sync external of {0} to {1} via the command line.",
                device, syncExternal);

            var result = device.ClockingStatusHandler.RequestClockingControlSetSyncExternal(syncExternal);

            // The label comes from IsError and the detail from ToDescription, so a failed request
            // is still shown with its description.
            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
