namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System;
    using System.Diagnostics;

    using SolteRen.ConMon;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.Routing;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>Changes a device switch VLAN configuration.</summary>
    /// <remarks>Rough and ready implementation, no validation of args/responses etc.</remarks>
    internal sealed class ConfigureDeviceSwitchVlanCommand : Command
    {
        /// <summary>Trace source to report progress with.</summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("ConfigureDeviceSwitchVlanCommand", SourceLevels.Information);

        /// <summary>
        /// The argument name must match what GetExistingDeviceFromArg reads, "device name".
        /// </summary>
        private static readonly Argument DeviceNameArg = new MandatoryArgument("device name", "Exact name of the device whose switch VLAN config is to be changed.");

        /// <summary>
        /// The option list comes from the SwitchVlanId enum names, so new values appear in the help
        /// text automatically.
        /// </summary>
        private static readonly Argument SwitchVlanConfigArg = new MandatoryArgument("id", $"Switch VLAN config to switch to; options are: {Enum.GetNames(typeof(SwitchVlanId)).AsString(false, false, ",")}.");

        /// <summary>
        /// Gets the definition of the command itself.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                return new Cmd("CONFIGSWITCHVLAN", "Configure switch VLAN at a given device.", this.Run, DeviceNameArg, SwitchVlanConfigArg);
            }
        }

        /// <summary>
        /// Invoked when the command is run.
        /// </summary>
        /// <param name="args">Arguments for command.</param>
        private void Run(UserArgumentValues args)
        {
            var device = this.GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            SwitchVlanId switchVlanId;
            // Stops when the text does not parse as a SwitchVlanId, so no default config is sent.
            if (!args.GetEnumValueForArgument(SwitchVlanConfigArg.Name, out switchVlanId))
            {
                return;
            }

            TraceSource.TraceEvent(TraceEventType.Information, 0, "Attempting to change the switch VLAN config of {0} to {1} via the command line.", device, switchVlanId);
            // The request's outcome is neither awaited nor printed; only the trace line records
            // the attempt.
            device.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(switchVlanId);
        }
    }
}
