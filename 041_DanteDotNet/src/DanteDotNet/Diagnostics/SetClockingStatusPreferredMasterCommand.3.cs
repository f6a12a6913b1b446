/*
 * Defines SetClockingStatusPreferredMaster, which resolves the device, parses a boolean
 * preferred-master value and traces the attempt. It then passes the value to the device's clocking
 * status handler. The handler hands back a result right away, and the command prints "Error" or
 * "Success" followed by that result's description.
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
    ///     Changes the preferred master state of a clock.
    /// </summary>
    internal sealed class SetClockingStatusPreferredMasterCommand : Command
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("SetClockingStatusPreferredMasterCommand", SourceLevels.Information);

        /// <summary>
        /// Supplies the help text for the device argument of this command.
        /// </summary>
        private static readonly Argument DeviceNameArg = new MandatoryArgument("device name",
            "Exact name of the device whose clocking status preferred master is to be changed.");

        private static readonly Argument PreferredMasterArg = new MandatoryArgument("preferredMaster",
            "Preferred Master boolean state that the device is to switch to.");

        /// <summary>
        ///     Gets the command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SetClockingStatusPreferredMaster",
                    "Sets the clocking status preferred master on a specified device.", Execute, DeviceNameArg,
                    PreferredMasterArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            if (device == null) return;

            bool preferredMaster;
            // A value that does not parse as a boolean ends the command before any request is
            // made.
            if (!args.GetBoolValueForArgument(PreferredMasterArg.Name, out preferredMaster)) return;

            // Traced at Information level, which the source's Information setting lets through, so
            // each attempt is recorded before the request.
            Trace.TraceEvent(TraceEventType.Information, 0,
                "Attempting to change the clocking status preferred master of {0} to {1} via the command line.",
                device, preferredMaster);

            var result = device.ClockingStatusHandler.RequestClockingControlSetPreferredMaster(preferredMaster);

            // The label comes from IsError and the detail from ToDescription, so a failed request
            // is still reported with its description rather than silently dropped.
            Console.WriteLine("{0}: {1}", result.IsError() ? "Error" : "Success", result.ToDescription());
        }
    }
}
