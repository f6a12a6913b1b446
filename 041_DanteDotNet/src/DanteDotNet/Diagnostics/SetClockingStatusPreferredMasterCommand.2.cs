/*
 * Console command that sets a routing device's clocking preferred-master flag. It resolves the
 * device, parses a boolean argument and traces the attempt. It then calls the device's clocking
 * status handler and prints Error or Success with the result's description.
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
    internal sealed class SetClockingStatusPreferredMasterCommand : Command
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(SetClockingStatusPreferredMasterCommand), SourceLevels.Information);

        /// <summary>
        /// Only the key "device name" and its help text are set here; Execute never reads this
        /// field and resolves the device through GetExistingDeviceFromArg.
        /// </summary>
        private static readonly Argument deviceNameArg = new MandatoryArgument("device name", "Exact name of the device whose clocking status preferred master is to be changed.");
        private static readonly Argument preferredMasterArg = new MandatoryArgument("preferredMaster", "Preferred Master boolean state that the device is to switch to.");


        public override Cmd Cmd => new Cmd("SetClockingStatusPreferredMaster", "Sets the clocking status preferred master on a specified device.", Execute, deviceNameArg, preferredMasterArg);


        private void Execute(UserArgumentValues args)
        {
            RoutingDevice? device = GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            // A value that GetBoolValueForArgument cannot read ends the command before anything is
            // traced or sent to the device.
            if (!args.GetBoolValueForArgument(preferredMasterArg.Name, out bool preferredMaster))
            {
                return;
            }

            trace.TraceInformation("Attempting to change the clocking status preferred master of {0} to {1} via the command line.", device, preferredMaster);

            ClockStatusChangeRequestResult result = device.ClockingStatusHandler.RequestClockingControlSetPreferredMaster(preferredMaster);

            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
