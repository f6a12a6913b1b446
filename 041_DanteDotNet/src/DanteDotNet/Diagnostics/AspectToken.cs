/*
 * Defines the SYSTEMRESET console command. It resolves a device by name, reads the reset mode as a
 * SystemResetMode value, logs a warning, and then asks the device to reset. If either lookup
 * fails, the command ends and no reset request is sent.
 */
using System;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class AspectToken : Command
    {
        private static readonly SeverityTraceSource uriAvailable = new SeverityTraceSource("DeviceSystemResetCommand", SourceLevels.Information);

        private static readonly Argument nextContainer = new MandatoryArgument("device name", "Exact name of the device to which a system reset instruction is to be sent.");

        /// <summary>
        /// The help text lists every SystemResetMode name, separated by commas. It is built once
        /// when the class is initialised, so it follows the enum's members.
        /// </summary>
        private static readonly Argument captionEnabled = new MandatoryArgument("mode", "System reset mode to undertake; options are: {0}.", Enum.GetNames(typeof(SystemResetMode)).AsString(false, false, ", "));

        public AspectToken()
        {
            
        }

        public override Cmd Cmd
        {
            get { return new Cmd("SYSTEMRESET", "Sends a system reset command to a device.", EnableDeployment, nextContainer, captionEnabled); }
        }

        private void EnableDeployment(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);
            if (device == null)
                return;

            SystemResetMode mode;
            // If the mode text cannot be turned into a SystemResetMode value, the command stops
            // here, even though the device has already been resolved.
            if (!args.GetEnumValueForArgument(captionEnabled.Name, out mode))
                return;

            uriAvailable.TraceEvent(TraceEventType.Warning, 0, "Sending system reset command to {0} with mode {1}.", device, mode);
            device.RequestSystemReset(mode, "CmdCallback");
        }
    }
}
