/*
 * Provides the CONFIGSWITCHVLAN command. It takes a device name and a SwitchVlanId name and asks
 * that device's switch VLAN config handler to apply the id. The request is traced at Information
 * level before it is sent.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics {
    [Export(typeof (Command))]
    sealed internal class ConfigureDeviceSwitchVlanCommand: Command {
        static private readonly SeverityTraceSource TraceSource
            = new SeverityTraceSource("ConfigureDeviceSwitchVlanCommand", SourceLevels.Information);

        static private readonly Argument DeviceNameArg
            = new MandatoryArgument("device name", "Exact name of the device whose sample rate is to be changed.");

        /// <summary>
        /// The help text lists the SwitchVlanId names joined by commas, so a new enum member
        /// appears in the help without further edits.
        /// </summary>
        static private readonly Argument VlanIdArg
            = new MandatoryArgument(
                "id",
                "Switch VLAN config to switch to; options are: {0}.",
                Enum.GetNames(typeof (SwitchVlanId)).AsString(false, false, ","));

        public override Cmd Cmd {
            get { return new Cmd("CONFIGSWITCHVLAN", "Configure switch VLAN at a given device.", ConfigureSwitchVlan, DeviceNameArg, VlanIdArg); }
        }

        /// <summary>
        /// Either lookup can end the command early. A null device, or an id that doesn't parse as a
        /// SwitchVlanId, returns before anything is traced or requested, so the log only records
        /// requests that are actually passed to the handler.
        /// </summary>
        private void ConfigureSwitchVlan(UserArgumentValues args) {
            var device = GetExistingDeviceFromArg(args);
            if (device == null) return;

            SwitchVlanId vlanId;
            if (!args.GetEnumValueForArgument(VlanIdArg.Name, out vlanId)) return;

            TraceSource.TraceEvent(
                                      TraceEventType.Information,
                                      0,
                                      "Attempting to change the switch VLAN config of {0} to {1} via the command line.",
                                      device,
                                      vlanId);
            device.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(vlanId);
        }
    }
}
