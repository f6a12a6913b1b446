/*
 * Defines the SYSTEMRESET console command, which takes a device name and a reset mode. It resolves
 * the device, parses the mode against the SystemResetMode enum, writes a warning-level trace and
 * then asks the device to reset. If either the device or the mode cannot be obtained, the method
 * returns before anything is sent.
 */
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Sends a system reset to the device.
    /// </summary>
    internal sealed class DeviceSystemResetCommand : Command
    {
        private static readonly SeverityTraceSource Trace =
            new SeverityTraceSource("DeviceSystemResetCommand", SourceLevels.Information);

        /// <summary>
        /// The help text lists the enum's member names joined by ", ", so adding a member to
        /// SystemResetMode also updates the help.
        /// </summary>
        private static readonly Argument ModeArg = new MandatoryArgument("mode",
            "System reset mode to undertake; options are: {0}.",
            new object[] {typeof(SystemResetMode).GetEnumNames().AsString(false, false, ", ")});

        /// <summary>
        ///     Gets the command.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                // A new Cmd is built on each read of the property. The device name argument comes
                // first, then the mode.
                return new Cmd("SYSTEMRESET", "Sends a system reset command to a device.", Execute,
                    CommonDiagnostics.MandatoryDeviceNameArg, ModeArg);
            }
        }

        private void Execute(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            if (device == null) return;

            SystemResetMode mode;
            // The mode is parsed as a SystemResetMode value. If parsing fails, no reset is sent.
            if (!args.GetEnumValueForArgument(ModeArg.Name, out mode)) return;

            // Warning severity passes the source's Information level, so this event is recorded
            // before the request goes out.
            Trace.TraceEvent(TraceEventType.Warning, 0, "Sending system reset command to {0} with mode {1}.",
                device, mode);

            device.RequestSystemReset(mode, "CmdCallback");
        }
    }
}
