/*
 * Defines the CONFIGSWITCHVLAN command, which takes a device name and a switch VLAN identifier and
 * asks that device's switch VLAN handler to apply the chosen configuration. The handler first
 * resolves an existing device from the arguments and then parses the identifier as a SwitchVlanId
 * enum value. It logs the attempt and then sends the request. If either step fails, the command
 * ends without sending anything.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using SolteRen;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(Command))]
    internal sealed class ConfigureDeviceSwitchVlanCommand : Command
    {
        public ConfigureDeviceSwitchVlanCommand()
        {
        }

        private static readonly SeverityTraceSource log = new SeverityTraceSource(
            "ConfigureDeviceSwitchVlanCommand",
            SourceLevels.Information);

        private static readonly Argument DeviceNameArg = new MandatoryArgument(
            "device name",
            "Exact name of the device whose sample rate is to be changed.");

        /// <summary>
        /// The help text lists the enum's names joined with commas and is built once when the class
        /// is initialised, so it follows the members of SwitchVlanId.
        /// </summary>
        private static readonly Argument VlanIdArg = new MandatoryArgument(
            "id",
            "Switch VLAN config to switch to; options are: {0}.",
            EnumerableExtensions.AsString(Enum.GetNames(typeof(SolteRen.ConMon.SwitchVlanId)), false, false, ","));

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("CONFIGSWITCHVLAN",
                    "Configure switch VLAN at a given device.",
                    ConfigureSwitchVlan,
                    DeviceNameArg,
                    VlanIdArg);
            }
        }

        private void ConfigureSwitchVlan(UserArgumentValues args)
        {
            RoutingDevice device = GetExistingDeviceFromArg(args);
            // A null device means no usable device was found, so the method returns before the id
            // is parsed.
            if (device == null)
            {
                return;
            }

            SolteRen.ConMon.SwitchVlanId id;
            if (!args.GetEnumValueForArgument(VlanIdArg.Name, out id))
            {
                return;
            }

            // The log entry is written before the request, so the attempt is recorded whatever the
            // handler then does.
            log.TraceEvent(TraceEventType.Information, 0, "Attempting to change the switch VLAN config of {0} to {1} via the command line.", device, id);
            device.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(id);
        }
    }
}
