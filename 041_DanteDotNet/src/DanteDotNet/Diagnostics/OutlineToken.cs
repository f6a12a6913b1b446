using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

using SolteRen.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class OutlineToken : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        private static readonly SeverityTraceSource trace =
          new SeverityTraceSource("ConfigureDeviceSwitchVlanCommand", System.Diagnostics.SourceLevels.Information);

        private static readonly Argument deviceNameArg = new MandatoryArgument("device name", "Exact name of the device whose switch VLAN config is to be changed.");
        private static readonly Argument switchVlanIdArg = new MandatoryArgument("id", $"Switch VLAN config to switch to; options are: {typeof(SwitchVlanId).GetEnumNames().AsString(delimiter: ",")}.");

        public override Cmd Cmd => new Cmd("CONFIGSWITCHVLAN", "Configure switch VLAN at a given device.", Execute, deviceNameArg, switchVlanIdArg);

        private void Execute(UserArgumentValues args)
        {
            var device = GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            if (!args.GetEnumValueForArgument(switchVlanIdArg.Name, out SwitchVlanId switchVlanId))
            {
                return;
            }

            trace.TraceEvent(System.Diagnostics.TraceEventType.Information,
                                    0,
                                    "Attempting to change the switch VLAN config of {0} to {1} via the command line.",
                                    device,
                                    switchVlanId
            );

            device.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(switchVlanId);
        }

    }
}
