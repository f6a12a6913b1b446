/*
 * Handles the SetClockingStatusPreferredMaster console command. It takes an exact device name and
 * a boolean, writes the attempt to a trace source and asks the device's clocking status handler to
 * set its preferred-master state. The handler returns its result at once, and the result is
 * printed as Success or Error followed by its description.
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
    internal sealed class SetClockingStatusPreferredMasterCommand : Command
    {
        public SetClockingStatusPreferredMasterCommand() { }

        private static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("SetClockingStatusPreferredMasterCommand", SourceLevels.Information);

        private static readonly Argument deviceNameArg = 
            new MandatoryArgument(
            "device name",
            "Exact name of the device whose clocking status preferred master is to be changed.");

        private static readonly Argument preferredMasterArg = 
            new MandatoryArgument(
            "preferredMaster",
            "Preferred Master boolean state that the device is to switch to.");

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "SetClockingStatusPreferredMaster", 
                    "Sets the clocking status preferred master on a specified device.",
                    HandleCommand, deviceNameArg, preferredMasterArg);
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
                preferredMasterArg.Name, out value))
            {
                return;
            }

            trace.TraceEvent
                (TraceEventType.Information, 0,
                "Attempting to change the clocking status preferred master of {0} " +
                "to {1} via the command line.", device, value);

            // The result comes straight back from the call, and IsError picks the label printed
            // before its description.
            ClockStatusChangeRequestResult result =
                device.ClockingStatusHandler.RequestClockingControlSetPreferredMaster(value);

            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
