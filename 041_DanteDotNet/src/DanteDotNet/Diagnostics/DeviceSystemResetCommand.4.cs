namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Diagnostics;

    using SolteRen.ConMon;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.Routing;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>Sends system reset command to a device.</summary>
    /// <remarks>Rough and ready implementation, no validation of args/responses etc.</remarks>
    internal sealed class DeviceSystemResetCommand : Command
    {
        /// <summary>Trace source to report progress with.</summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DeviceSystemResetCommand", SourceLevels.Information);

        /// <summary>
        /// Kept in a static field so the same instance is passed to Cmd and its name is used for
        /// lookup in Run.
        /// </summary>
        private static readonly Argument DeviceNameArg = new MandatoryArgument("device name", "Exact name of the device to which a system reset instruction is to be sent.");

        /// <summary>
        /// The option list is built from the enum names, so adding a SystemResetMode value shows up
        /// in the help text without edits here.
        /// </summary>
        private static readonly Argument ResetModeArg = new MandatoryArgument("mode", $"System reset mode to undertake; options are: {Enum.GetNames(typeof(SystemResetMode)).AsString(false, false, ", ")}.");

        /// <summary>
        /// Gets the definition of the command itself.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SYSTEMRESET", "Sends a system reset command to a device.", this.Run, DeviceNameArg, ResetModeArg);
            }
        }

        /// <summary>
        /// Invoked when the command is run.
        /// </summary>
        /// <param name="args">Arguments for command.</param>
        private void Run(UserArgumentValues args)
        {
            // A null device means no usable connection was found, so the command stops without
            // sending anything.
            var device = this.GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            SystemResetMode mode;
            // Stops when the mode text does not parse as a SystemResetMode, so no reset is sent
            // with a default mode.
            if (!args.GetEnumValueForArgument(ResetModeArg.Name, out mode))
            {
                return;
            }

            // Traced as a warning rather than information because a reset interrupts the device.
            TraceSource.TraceEvent(TraceEventType.Warning, 0, "Sending system reset command to {0} with mode {1}.", device, mode);
            device.RequestSystemReset(mode, "CmdCallback");
        }
    }
}
