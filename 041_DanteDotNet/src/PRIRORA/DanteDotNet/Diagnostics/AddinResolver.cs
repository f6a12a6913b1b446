/*
 * Adds a SYSTEMRESET console command that takes a device name and a reset mode, checks both,
 * writes a warning-level trace and then asks the device to reset in that mode.
 */
using System;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class AddinResolver : Routing.Command
    {
        private static readonly SeverityTraceSource traceEvent = new SeverityTraceSource("DeviceSystemResetCommand", System.Diagnostics.SourceLevels.Information);

        /// <summary>
        /// The help text is built from Enum.GetNames, so the listed options follow the
        /// SystemResetMode values.
        /// </summary>
        private static readonly Argument mode = new MandatoryArgument("mode",
            "System reset mode to undertake; options are: {0}.",
            Enum.GetNames(typeof(SystemResetMode)).AsString());

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SYSTEMRESET", "Sends a system reset command to a device.", CmdCallback,
                    CommonDiagnostics.MandatoryDeviceNameArg, mode);
            }
        }

        /// <summary>
        /// Each step returns early if it fails, so the trace and the reset request happen only when
        /// a device was found and the mode parsed as a SystemResetMode.
        /// </summary>
        private void CmdCallback(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);
            if (device == null)
            {
                return;
            }

            SystemResetMode resetMode;
            if (!args.GetEnumValueForArgument(mode.Name, out resetMode))
            {
                return;
            }

            // ReSharper disable once PossibleNullReferenceException - we've checked that device is not null
            traceEvent.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Sending system reset command to {0} with mode {1}.", device, resetMode);

            device.RequestSystemReset(resetMode);
        }
    }
}
