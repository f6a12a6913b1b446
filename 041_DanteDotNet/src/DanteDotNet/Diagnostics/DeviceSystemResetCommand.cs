/*
 * Provides the SYSTEMRESET console command, which asks a named device to reset in a chosen mode.
 * The Cmd property binds ResetDevice to the mandatory device-name argument and the mode argument.
 * ResetDevice resolves the device, parses the mode as a SystemResetMode, logs a warning through
 * the class's trace source and then sends the request.
 */
using System;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class DeviceSystemResetCommand : Command
    {
        // Constructors

        public DeviceSystemResetCommand()
        {
        }

        // Methods

        private void ResetDevice(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);
            SystemResetMode mode;

            // If the device is not found or the mode text does not parse to a SystemResetMode,
            // this returns before any trace or request.
            if (device == null || !args.GetEnumValueForArgument(ModeArg.Name, out mode))
            {
                return;
            }

            ((TraceSource)Trace).TraceEvent(
                TraceEventType.Warning,
                0,
                "Sending system reset command to {0} with mode {1}.",
                new object[] { device, mode });

            device.RequestSystemReset(mode, "CmdCallback");
        }

        // Properties

        public override Cmd Cmd
        {
            get
            {
                // A new Cmd is built on each read of this property.
                return new Cmd(
                    "SYSTEMRESET",
                    "Sends a system reset command to a device.",
                    this.ResetDevice,
                    CommonDiagnostics.MandatoryDeviceNameArg,
                    ModeArg);
            }
        }

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("DeviceSystemResetCommand", SourceLevels.Information);

        /// <summary>
        /// The help text is filled with every SystemResetMode name joined by ", ", so new enum
        /// members appear in it without further edits.
        /// </summary>
        private static readonly Argument ModeArg = new MandatoryArgument(
            "mode",
            "System reset mode to undertake; options are: {0}.",
            Enum.GetNames(typeof(SystemResetMode)).AsString(false, false, ", "));
    }
}
