/*
 * Console command that sets a routing device's clocking sync-external flag from a boolean
 * argument. It traces the attempt, sends the change through the device's clocking status handler
 * and reports the returned result as Error or Success with its description.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SetClockingStatusSyncExternalCommand : Command
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(SetClockingStatusSyncExternalCommand), SourceLevels.Information);

        /// <summary>
        /// This field supplies the key "device name" and its help text for the Cmd; Execute
        /// resolves the device through GetExistingDeviceFromArg rather than reading the field.
        /// </summary>
        private static readonly Argument deviceNameArg = new MandatoryArgument("device name", "Exact name of the device whose clocking status sync external is to be changed.");
        private static readonly Argument syncExternalArg = new MandatoryArgument("syncExt", "Sync External boolean state that the device is to switch to.");


        public override Cmd Cmd => new Cmd("SetClockingStatusSyncExternal", "Sets the clocking status sync external on a specified device.", Execute, deviceNameArg, syncExternalArg);


        private void Execute(UserArgumentValues args)
        {
            RoutingDevice? device = GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            if (!args.GetBoolValueForArgument(syncExternalArg.Name, out bool syncExternal))
            {
                return;
            }

            trace.TraceInformation("Attempting to change the clocking status sync external of {0} to {1} via the command line.", device, syncExternal);

            // The result returned by this call is printed at once; no callback is registered,
            // unlike the ping command.
            ClockStatusChangeRequestResult result = device.ClockingStatusHandler.RequestClockingControlSetSyncExternal(syncExternal);

            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
