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
    /// A command that, when executed, requests the preferred master clocking status to be set or removed from a particular device
    /// </summary>
    internal sealed class AspectTreeDriveConverter : Command
    {
        #region Static Fields

        /// <summary>
        /// The trace source name differs from the class name, so filter traces by this string.
        /// </summary>
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("SetClockingStatusPreferredMasterCommand", SourceLevels.Information);

        static readonly Argument deviceNameArgument =
            new MandatoryArgument(
                "device name",
                "Exact name of the device whose clocking status preferred master is to be changed.");

        static readonly Argument preferredMasterState =
            new MandatoryArgument(
                "preferredMaster",
                "Preferred Master boolean state that the device is to switch to.");

        #endregion

        #region Constructors

        public AspectTreeDriveConverter()
        {
        }

        #endregion

        #region Instance Properties

        public override Cmd Cmd =>
            new Cmd(
                "SetClockingStatusPreferredMaster",
                "Sets the clocking status preferred master on a specified device.",
                Execute,
                deviceNameArgument,
                preferredMasterState);

        #endregion

        #region Instance Methods

        /// <summary>
        /// Start the set clocking status preferred master process.
        /// </summary>
        /// <param name="args"> The arguments for the command. Contains the name of the device whose clocking status preferred master is to be changed alongside the preferred master status needed. </param>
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
                    preferredMasterState.Name,
                    out bool preferredMaster))
            {
                return;
            }

            // The attempt is traced before the request so it is recorded even if the request then
            // fails.
            Trace.TraceEvent(
                TraceEventType.Information,
                0,
                "Attempting to change the clocking status preferred master of {0} to {1} via the command line.",
                device,
                preferredMaster);

            ClockStatusChangeRequestResult result =
                device.ClockingStatusHandler.RequestClockingControlSetPreferredMaster(preferredMaster);

            // Example output: "Success: <description>", or "Error: <description>" when the result
            // is an error.
            Console.WriteLine("{0}: {1}",
                              result.IsError() ? "Error" : "Success",
                              result.ToDescription());
        }

        #endregion
    }
}
