/*
 * Defines the CONFIGSWITCHVLAN console command, which takes a device name and a SwitchVlanId value
 * by name. Execute resolves the device through the base class, parses the id as an enum member,
 * logs the attempt and passes the value to the device's switch VLAN config handler.
 */
using System;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using Console = System.Console;
using TraceEventType = System.Diagnostics.TraceEventType;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class MethodOptions : PRIRORA.DanteDotNet.Diagnostics.Routing.Command
    {
        public MethodOptions()
        {
        }

        #region Private members

        private static readonly SeverityTraceSource Tracer = new SeverityTraceSource(
            "ConfigureDeviceSwitchVlanCommand", System.Diagnostics.SourceLevels.Information);

        private static readonly Argument DeviceNameArgument = new MandatoryArgument("device name",
            "Exact name of the device whose switch VLAN config is to be changed.");

        /// <summary>
        /// The help text is built once, when the type initialises, by joining every SwitchVlanId
        /// name with commas into the {0} placeholder, so new enum members appear in the help
        /// without edits here.
        /// </summary>
        private static readonly Argument SwitchVlanIdArgument = new MandatoryArgument("id",
            "Switch VLAN config to switch to; options are: {0}.",
            Enum.GetNames(typeof(SwitchVlanId)).AsString(false, false, ","));
        #endregion
        public override Cmd Cmd => new Cmd("CONFIGSWITCHVLAN", "Configure switch VLAN at a given device.",
            Execute,
            DeviceNameArgument, SwitchVlanIdArgument);

        private void Execute(UserArgumentValues arguments)
        {
            var device = GetExistingDeviceFromArg(arguments);

            if (device == null)
                return;

            // The text must parse as a SwitchVlanId member; otherwise the command ends without
            // logging or requesting anything.
            if (!arguments.GetEnumValueForArgument(SwitchVlanIdArgument.Name, out SwitchVlanId switchVlanId))
                return;

            Tracer.TraceEvent(TraceEventType.Information, 0,
                "Attempting to change the switch VLAN config of {0} to {1} via the command line.", device,
                switchVlanId);

            // Nothing is printed here, so any outcome of the request is not reported by this
            // method.
            device.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(switchVlanId);
        }
    }
}
