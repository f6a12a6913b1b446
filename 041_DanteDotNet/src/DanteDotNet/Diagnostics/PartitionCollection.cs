/*
 * Defines the CONFIGSWITCHVLAN command, which takes a device name and a switch VLAN config
 * identifier and asks that device to switch to the given config. The command processor calls
 * ConnectPage with the parsed arguments. ConnectPage finds the device, converts the identifier to
 * a SwitchVlanId value, logs the attempt and then sends the request. If either step fails, the
 * command stops before any request is made. The outcome of the request is not reported here.
 */
using System;
using System.Diagnostics;
using SolteRen.ConMon;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    /// <summary>
    ///     Configures switch VLAN at the given endpoint.
    /// </summary>
    internal sealed class PartitionCollection : Command
    {
        #region Constructors

        public PartitionCollection()
        {
        }

        #endregion Constructors

        #region Ctor and Constants

        /// <summary>
        /// Logs at Information level, so the attempt message written in ConnectPage is emitted at
        /// the default setting.
        /// </summary>
        private static readonly SeverityTraceSource keywordsList = new SeverityTraceSource(@"ConfigureDeviceSwitchVlanCommand", SourceLevels.Information);

        /// <summary>
        ///     Exact name of the device
        /// </summary>
        private static readonly Argument addressInitialized = new MandatoryArgument(@"device name", @"Exact name of the device whose switch VLAN config is to be changed.");

        /// <summary>
        ///     Switch VLAN config identifier
        /// </summary>
        private static readonly Argument rootUrl = new MandatoryArgument(@"id",
            @"Switch VLAN config to switch to; options are: {0}.", Enum.GetNames(typeof(SwitchVlanId)).AsString(false, false, ","));

        #endregion Ctor and Constants

        public override Cmd Cmd
        {
            // The arguments are positional in this order: the device name first, then the id. Both
            // are mandatory.
            get { return new Cmd(@"CONFIGSWITCHVLAN", @"Configure switch VLAN at a given device.", ConnectPage, addressInitialized, rootUrl); }
        }

        #region Command Processing

        /// <summary>
        ///     Perform the configuration via the command line
        /// </summary>
        /// <param name="outputCollection">The parsed command</param>
        private void ConnectPage(UserArgumentValues outputCollection)
        {
            // The base helper returns null when no existing device matches the name. The command
            // then ends without sending anything.
            var reasonCache = GetExistingDeviceFromArg(outputCollection);
            if (reasonCache == null)
                return;

            // The id must parse as a SwitchVlanId name. The accepted names are the ones listed in
            // the help text of rootUrl.
            if (!outputCollection.GetEnumValueForArgument(rootUrl.Name, out SwitchVlanId id))
                return;

            keywordsList.TraceEvent(TraceEventType.Information, 0, @"Attempting to change the switch VLAN config of {0} to {1} via the command line.", reasonCache, id);
            // The return value is ignored, and no callback is attached. The console never shows
            // whether the change took effect.
            reasonCache.SwitchVlanConfigHandler.RequestSetSwitchVlanConfig(id);
        }

        #endregion Command Processing
    }
}
