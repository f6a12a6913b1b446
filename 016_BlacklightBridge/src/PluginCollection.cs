/*
 * Adds a bridge start-up component that hands the detector and connection factory to the
 * TdmConnectionsAutoBuilder base and supplies it with remote terminals that pair a host ID with a
 * fixed constant.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace Blacklight.Bridge
{
    /// <summary>
    /// No creation policy is set, so MEF's default applies and each importer's requested policy
    /// decides sharing.
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent))]
    class PluginCollection : TdmConnectionsAutoBuilder, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Being const, this value is copied into any assembly that reads it when that assembly is
        /// compiled.
        /// </summary>
        public const int
            logCount = 1;

        [ImportingConstructor]
        public PluginCollection(
            ConfiguredBlacklightBridgeDetector bridgeDetector,
            LocalHostBlacklightConnectionFactory connectionFactory)
            : base(bridgeDetector, connectionFactory)
        {
        }

        /// <summary>
        /// Called by the base class to get a terminal for a remote host.
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            // Example: any host ID becomes a terminal whose second value is 1.
            return new Terminal(remoteDeviceHostId, logCount);
        }
    }
}
