using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using SolteRen.ConMon;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Implementation of a Dante command.
    /// </summary>
    internal sealed class ConfigureDeviceSwitchVlanCommand : Command
    {
        #region Fields

        /// <summary>
        /// Internal trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(nameof(ConfigureDeviceSwitchVlanCommand), SourceLevels.Information);

        /// <summary>
        /// Device name arg.
        /// </summary>
        private static readonly Argument NameArg = new MandatoryArgument(
            "device name",
            "Exact name of the device whose switch VLAN config is to be changed.");

        /// <summary>
        /// Switch VLAN config id arg.
        /// </summary>
        private static readonly Argument IdArg = new MandatoryArgument(
            "id",
            "Switch VLAN config to switch to; options are: {0}.",
            Enum.GetNames(typeof(SwitchVlanId)).AsString());

        #endregion

        #region Public functions

        public override Cmd Cmd => new Cmd(
            "CONFIGSWITCHVLAN",
            "Configure switch VLAN at a given device.",
            ConfigureSwitchVlan,
            NameArg,
            IdArg);

        /// <summary>
        /// The action to carry out when the user requests a change of a device's switch VLAN config.
        /// This happens when the Dante device name matches the command's user argument.
        /// </summary>
        /// <param name="values">Command argument values supplied by the user.</param>
        private void ConfigureSwitchVlan(UserArgumentValues values)
        {
            // Both arguments must resolve before anything is traced or requested.
            RoutingDevice routingDevice = GetExistingDeviceFromArg(values);
            if (routingDevice == null)
            {
                return;
            }

            // The id must parse as a SwitchVlanId name; the help text lists them from
            // Enum.GetNames.
            if (!values.GetEnumValueForArgument(IdArg.Name, out SwitchVlanId config))
            {
                return;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0,
                "Attempting to change the switch VLAN config of {0} to {1} via the command line.", routingDevice, config);
            // This only issues the request; the outcome is handled by the device's handler.
            routingDevice.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(config);
        }

        #endregion
    }
}
