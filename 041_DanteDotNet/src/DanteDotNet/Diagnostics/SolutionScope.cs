using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;


namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    /// Class to represent the CONFIGSWITCHVLAN command
    /// </summary>
    internal sealed class SolutionScope : Command
    {
        #region Private Fields

        /// <summary>
        /// Trace source object
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("ConfigureDeviceSwitchVlanCommand", SourceLevels.Information);

        /// <summary>
        /// Name of the device to which to apply the switch VLAN config
        /// </summary>
        private static readonly Argument deviceNameArgument = new MandatoryArgument("device name",
            "Exact name of the device whose switch VLAN config is to be changed.");

        /// <summary>
        /// Name of the switch VLAN config to apply
        /// </summary>
        private static readonly Argument switchVlanIdArgument = new MandatoryArgument("id",
            "Switch VLAN config to switch to; options are: {0}.",
            EnumerableExtensions.AsString(Enum.GetNames(typeof (SwitchVlanId)), false, false, ","));

        #endregion


        #region Construction

        public SolutionScope()
        {
        }

        #endregion


        #region Command Implementation

        /// <summary>
        /// Returns a corresponding Cmd.
        /// </summary>
        public override Cmd Cmd
        {
            get
            {
                // The command acts only on a device that is already known; it does not open a new
                // connection.
                return new Cmd("CONFIGSWITCHVLAN", "Configure switch VLAN at a given device.", ConfigureSwitchVlan, deviceNameArgument,
                    switchVlanIdArgument);
            }
        }


        /// <summary>
        /// Requests the specified switch VLAN config at an already known device.
        /// </summary>
        /// <param name="args">
        /// Placed by CmdInterp. Use this to pull the user-specified arguments out from.
        /// </param>
        private void ConfigureSwitchVlan(UserArgumentValues args)
        {
            // Null means the device argument did not match a known device.
            var device = GetExistingDeviceFromArg(args);

            if (device == null)
            {
                return;
            }

            SwitchVlanId switchVlanId;
            // Stops without a request if the id is not one of the SwitchVlanId names listed in the
            // argument help.
            if (!args.GetEnumValueForArgument<SwitchVlanId>(switchVlanIdArgument.Name, out switchVlanId))
            {
                return;
            }

            traceSource.TraceEvent(TraceEventType.Information, 0, "Attempting to change the switch VLAN config of {0} to {1} via the command line.", device, switchVlanId);

            // This only requests the change; whether the device applies it is reported elsewhere.
            device.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(switchVlanId);
        }

        #endregion
    }
}
