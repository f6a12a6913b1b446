/*
 * Handles the SYSTEMRESET console command. It resolves an existing device, parses the reset mode
 * as a SystemResetMode name, writes a warning-level trace and sends the reset request to the
 * device. A missing device or an unreadable mode ends the command before anything is traced or
 * sent.
 */
using System;

using System.Diagnostics;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class SystemResetCommand : Command
    {
        public SystemResetCommand() { }

        private static readonly SeverityTraceSource trace = 
            new SeverityTraceSource("DeviceSystemResetCommand", SourceLevels.Information);

        /// <summary>
        /// The help text lists every SystemResetMode name. It is built once from Enum.GetNames when
        /// the class is initialised, so new enum members appear in it without editing this string.
        /// </summary>
        private static readonly Argument modeArg = 
            new MandatoryArgument("mode", "System reset mode to undertake; options are: {0}.",
            Enum.GetNames(typeof(SystemResetMode)).AsString(false, false));

        public override Cmd Cmd
        {
            get
            {
                return new Cmd(
                    "SYSTEMRESET", "Sends a system reset command to a device.",
                    HandleCommand, CommonDiagnostics.MandatoryDeviceNameArg, modeArg);
            }
        }

        private void HandleCommand(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);
            if (device == null)
            {
                return;
            }

            SystemResetMode resetMode;
            // GetEnumValueForArgument turns the text into a SystemResetMode. Text it cannot read
            // as a member name ends the command with no reset sent.
            if (!args.GetEnumValueForArgument(modeArg.Name, out resetMode))
            {
                return;
            }

            // Logged at Warning level, unlike the Information level the other shown commands use,
            // and before the request is sent.
            trace.TraceEvent(
                TraceEventType.Warning, 0,
                "Sending system reset command to {0} with mode {1}.", device, resetMode);

            device.RequestSystemReset(resetMode, "CmdCallback");
        }
    }
}
