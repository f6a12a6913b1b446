/*
 * Defines the CONFIGSWITCHVLAN console command, which asks a named device to change its switch
 * VLAN configuration to one of the values of SwitchVlanId. Execute resolves the device and parses
 * the enum value. It then logs the attempt through a trace source at Information level and calls
 * the device's switch VLAN handler; a failure at either of the first two steps stops the command.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // ReSharper disable once InconsistentNaming
    internal sealed class PartitionLoaderSymbolSite : Command
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ConfigureDeviceSwitchVlanCommand", System.Diagnostics.SourceLevels.Information);
        private static readonly Argument deviceNameArgument = new MandatoryArgument(
            "device name",
            "Exact name of the device whose switch VLAN config is to be changed.", Array.Empty<object>());
        private static readonly Argument vlanIdArgument = new MandatoryArgument(
            "id",
            "Switch VLAN config to switch to; options are: {0}.", new object[] { Enum.GetNames(typeof(SwitchVlanId)).AsString() });

        public override Cmd Cmd => new Cmd(
            "CONFIGSWITCHVLAN",
            "Configure switch VLAN at a given device.",
            Execute,
            deviceNameArgument,
            vlanIdArgument);

        private void Execute(UserArgumentValues values)
        {
            // This method prints nothing when the device lookup yields null or the enum value
            // can't be parsed; the command simply returns.
            var device = GetExistingDeviceFromArg(values);
            if (device is null)
            {
                return;
            }
            if (!values.GetEnumValueForArgument<SwitchVlanId>(vlanIdArgument.Name, out var vlanId))
            {
                return;
            }
            trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Attempting to change the switch VLAN config of {0} to {1} via the command line.", device, vlanId);
            device.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(vlanId);
        }
    }
}
