/*
 * Implements the SetClockingStatusSyncExternal diagnostic command, which switches a device's
 * clocking sync external setting on or off. Execute finds the device, parses the boolean argument
 * and traces the attempt. It then sends the request through the device's clocking status handler
 * and prints the result's description, labelled as an error or a success.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class SetClockingStatusSyncExternalCommand : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        /// <summary>
        /// A single trace source is shared by every run of the command and reports at Information
        /// level and above.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SetClockingStatusSyncExternalCommand", System.Diagnostics.SourceLevels.Information);

        private static readonly Argument deviceNameArgument = new MandatoryArgument("device name",
            "Exact name of the device whose clocking status sync external is to be changed.");

        private static readonly Argument syncExternalArgument = new MandatoryArgument("syncExt",
            "Sync External boolean state that the device is to switch to.");

        public override Cmd Cmd =>
            new Cmd("SetClockingStatusSyncExternal",
                "Sets the clocking status sync external on a specified device.", Execute, deviceNameArgument,
                syncExternalArgument);

        private void Execute(UserArgumentValues args)
        {
            var currentTarget = GetExistingDeviceFromArg(args);
            if (currentTarget == null)
                return;

            // A value that cannot be parsed as a boolean ends the command before anything is
            // traced or requested.
            if (!args.GetBoolValueForArgument(syncExternalArgument.Name, out var syncExt))
                return;

            // The attempt is logged before the request is sent, so a failed request still leaves a
            // trace entry.
            traceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                "Attempting to change the clocking status sync external of {0} to {1} via the command line.",
                currentTarget, syncExt);

            var result =
                currentTarget.ClockingStatusHandler.RequestClockingControlSetSyncExternal(syncExt);
            // The label depends only on IsError; the detail text comes from ToDescription on the
            // same result.
            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success",
                result.ToDescription());
        }
    }
}
