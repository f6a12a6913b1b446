/*
 * Adds a SYSTEMRESET routing command that finds a device by exact name and asks it to perform a
 * system reset in the chosen mode. MEF discovers the class through its Export attribute. The Cmd
 * property binds the two mandatory arguments to Execute, which returns without sending anything
 * when either argument cannot be resolved.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(PRIRORA.DanteDotNet.Diagnostics.Routing.Command))]
    internal sealed class DeviceSystemResetCommand : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DeviceSystemResetCommand", SourceLevels.Information);

        public DeviceSystemResetCommand()
        {
        }

        private static readonly Argument deviceNameArgument = new MandatoryArgument("device name", "Exact name of the device to which a system reset instruction is to be sent.");
        /// <summary>
        /// The help text lists every SystemResetMode name, separated by commas, so the listed
        /// options follow the enum's members.
        /// </summary>
        private static readonly Argument modeArgument = new MandatoryArgument("mode", "System reset mode to undertake; options are: {0}.", Enum.GetNames(typeof(SystemResetMode)).AsString(false, false, ", "));

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SYSTEMRESET", "Sends a system reset command to a device.", Execute, deviceNameArgument, modeArgument);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            var d = GetExistingDeviceFromArg(args);
            if (d == null)
                return;

            SystemResetMode mode;
            // When the mode argument cannot be turned into a SystemResetMode value, nothing is
            // sent.
            if (!args.GetEnumValueForArgument(modeArgument.Name, out mode))
                return;

            // The message is traced as a Warning, which passes the source's Information level. It
            // is recorded before the request goes out, and the request is tagged with the
            // "CmdCallback" string.
            trace.TraceEvent(TraceEventType.Warning, 0, "Sending system reset command to {0} with mode {1}.", d, mode);
            d.RequestSystemReset(mode, "CmdCallback");
        }
    }
}
