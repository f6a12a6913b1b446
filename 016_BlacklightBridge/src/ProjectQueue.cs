/*
 * Builds TDM connections through the auto-builder base, using the detected configuration and a
 * local-host connection factory. Its only addition is choosing the terminal on the remote device.
 */
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;

namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class ProjectQueue : TdmConnectionsAutoBuilder, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Public, so other code can refer to the TDM port number used for every remote terminal.
        /// </summary>
        public const int BridgeTdmPort = 1;

        [ImportingConstructor]
        public ProjectQueue(ConfiguredBlacklightBridgeDetector config, LocalHostBlacklightConnectionFactory connectionFactory)
            : base(config, connectionFactory)
        {
        }

        /// <summary>
        /// Always pairs the remote host id with BridgeTdmPort; for a host id H this returns
        /// Terminal(H, 1), whatever device it is.
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(
            HostID remoteDeviceHostId)
        {
            return new Terminal(remoteDeviceHostId , BridgeTdmPort);
        }
    }
}
