/*
 * Handles the SetClockingStatusSyncExternal console command. It takes an exact device name and a
 * boolean, writes the attempt to a trace source and asks the device's clocking status handler to
 * set its sync-external state. The handler returns its result at once, and the result is printed
 * as Success or Error followed by its description.
 */
using System;
using System.Diagnostics;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SetClockingStatusSyncExternalCommand : Command
    {
        public SetClockingStatusSyncExternalCommand() { }

        private static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("SetClockingStatusSyncExternalCommand", SourceLevels.Information);

        private static readonly Argument deviceNameArg = 
            new MandatoryArgument(
            "device name",
            "Exact name of the device whose clocking status sync external is to be changed.");

        private static readonly Argument syncExternalArg = 
            new MandatoryArgument(
            "syncExt",
            "Sync External boolean state that the device is to switch to.");

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "SetClockingStatusSyncExternal", 
                    "Sets the clocking status sync external on a specified device.",
                    HandleCommand, deviceNameArg, syncExternalArg);
            }
        }

        private void HandleCommand(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);
            // A null device ends the command before the boolean argument is read.
            if (device == null)
            {
                return;
            }

            bool value;
            // GetBoolValueForArgument does the parsing. A value it cannot read as a bool ends the
            // command before anything is traced or sent.
            if (!args.GetBoolValueForArgument(
                syncExternalArg.Name, out value))
            {
                return;
            }

            trace.TraceEvent
                (TraceEventType.Information, 0,
                "Attempting to change the clocking status sync external of {0} " +
                "to {1} via the command line.", device, value);

            // The result comes straight back from the call, and IsError picks the label printed
            // before its description.
            ClockStatusChangeRequestResult result =
                device.ClockingStatusHandler.RequestClockingControlSetSyncExternal(value);

            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
