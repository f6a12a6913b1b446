/*
 * Defines a console command that looks up an existing routing device by name, parses a switch VLAN
 * mode from its second argument and asks the device's switch VLAN handler to apply that mode,
 * logging the attempt first. If either the device lookup or the mode parse fails, the command ends
 * without sending a request.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// The MEF export as Command lets this command be discovered alongside the other diagnostics
    /// commands.
    /// </summary>
    [Export(typeof(Command))]
    internal sealed class ConfigureSwitchVlanCommand : Command
    {
        static readonly SeverityTraceSource Trace = new SeverityTraceSource(
            "ConfigureDeviceSwitchVlanCommand", SourceLevels.Information);

        static readonly Argument DeviceNameArgument = new MandatoryArgument("device name", "Exact name of the device whose sample rate is to be changed.");

        /// <summary>
        /// The help text's {0} is filled with every SwitchVlanId name, comma separated, so the
        /// listed options follow the enum.
        /// </summary>
        static readonly Argument VlanIdArgument = new MandatoryArgument("id", "Switch VLAN config to switch to; options are: {0}.",
            System.Enum.GetNames(typeof(SwitchVlanId)).AsString(false, false, ","));

        public ConfigureSwitchVlanCommand()
        { }

        public override Cmd Cmd => new Cmd(
            "CONFIGSWITCHVLAN",
            "Configure switch VLAN at a given device.",
            Execute,
            DeviceNameArgument, VlanIdArgument);

        void Execute(UserArgumentValues args)
        {
            RoutingDevice device = GetExistingDeviceFromArg(args);
            if (device == null)
                return;
            if (!args.GetEnumValueForArgument(VlanIdArgument.Name, out SwitchVlanId mode))
                return;

            Trace.TraceEvent(TraceEventType.Information, 0,
                "Attempting to change the switch VLAN config of {0} to {1} via the command line.", device, mode);
            device.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(mode);
        }
    }
}
