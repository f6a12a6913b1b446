/*
 * Sends a system reset request to one named device from the command line. The SYSTEMRESET command
 * takes a device name and a mode. ResetDevice resolves the device first, then parses the mode, and
 * stops quietly at the first step that fails, so no request is sent unless both succeed.
 */
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Attributes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class DeviceSystemResetCommand : 
        Command
    {
        public DeviceSystemResetCommand()
        {
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource(typeof(DeviceSystemResetCommand).Name,
                SourceLevels.Information);

        private static readonly Argument deviceNameArg =
            new MandatoryArgument("device name",
                "Exact name of the device to which a system reset instruction is to be sent.");
        /// <summary>
        /// The help text lists every SystemResetMode name joined by ", ", so it stays in step with
        /// the enum as members are added.
        /// </summary>
        private static readonly Argument modeArg =
            new MandatoryArgument("mode", "System reset mode to undertake; options are: {0}.",
                Enum.GetNames(typeof(SystemResetMode)).AsString(false, false, ", "));

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("SYSTEMRESET", "Sends a system reset command to a device.",
                     ResetDevice, new[] { deviceNameArg, modeArg });
            }
        }

        private void ResetDevice(UserArgumentValues args)
        {
            RoutingDevice loadedDevice = GetExistingDeviceFromArg(args);
            if (loadedDevice == null)
                return;

            SystemResetMode mode;
            if (!args.GetEnumValueForArgument(modeArg.Name, out mode))
                return;
            // This is logged at Warning level, which the Information-level source lets through,
            // just before the request goes out.
            trace.TraceEvent(TraceEventType.Warning, 0,
                "Sending system reset command to {0} with mode {1}.",
                loadedDevice, mode);
            loadedDevice.RequestSystemReset(mode, "CmdCallback");
        }
    }
}
