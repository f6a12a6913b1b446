/*
 * Implements the SetClockingStatusPreferredMaster diagnostic command, which switches a device's
 * clocking preferred master setting on or off. Execute finds the device, parses the boolean
 * argument and traces the attempt. It then sends the request through the device's clocking status
 * handler and prints the result's description, labelled by whether the result is an error.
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
    internal sealed class SetClockingStatusPreferredMasterCommand : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        /// <summary>
        /// A single trace source is shared by every run of the command and reports at Information
        /// level and above.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SetClockingStatusPreferredMasterCommand", System.Diagnostics.SourceLevels.Information);

        private static readonly Argument deviceNameArgument = new MandatoryArgument("device name",
            "Exact name of the device whose clocking status preferred master is to be changed.");

        private static readonly Argument preferredMasterArgument = new MandatoryArgument("preferredMaster",
            "Preferred Master boolean state that the device is to switch to.");

        public override Cmd Cmd =>
            new Cmd("SetClockingStatusPreferredMaster",
                "Sets the clocking status preferred master on a specified device.", Execute, deviceNameArgument,
                preferredMasterArgument);

        private void Execute(UserArgumentValues args)
        {
            var currentTarget = GetExistingDeviceFromArg(args);
            // A missing device ends the command before the boolean argument is read.
            if (currentTarget == null)
                return;

            // A value that cannot be parsed as a boolean ends the command before anything is
            // traced or requested.
            if (!args.GetBoolValueForArgument(preferredMasterArgument.Name, out var preferredMaster))
                return;

            // The attempt is traced before the request, so it is logged even when the request
            // fails.
            traceSource.TraceEvent(
                System.Diagnostics.TraceEventType.Information,
                0,
                "Attempting to change the clocking status preferred master of {0} to {1} via the command line.",
                currentTarget, preferredMaster);

            var result =
                currentTarget.ClockingStatusHandler.RequestClockingControlSetPreferredMaster(preferredMaster);
            // The label comes from IsError on the result, so the output reads, for example,
            // "Error: " followed by the result's description.
            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success",
                result.ToDescription());
        }
        
    }
}
