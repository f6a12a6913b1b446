/*
 * Supplies the remote TDM terminal that the inherited connection auto-building logic needs for the
 * bridge. MEF passes in the configured bridge device detector and the local-host connection
 * factory, and both go straight to the base class.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class BridgeBlacklightConnectionsAutoBuilder : TdmConnectionsAutoBuilder, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Every remote TDM terminal built here gets this terminal number, whatever the remote host
        /// is.
        /// </summary>
        public const int RemoteTdmTerminalNumber = 1;

        protected override SeverityTraceSource Trace => trace;

        [ImportingConstructor]
        public BridgeBlacklightConnectionsAutoBuilder(ConfiguredBridgeDeviceDetector deviceDetector,
            LocalHostBlacklightConnectionFactory connectionFactory)
            : base(deviceDetector, connectionFactory)
        {
        }

        private readonly SeverityTraceSource trace =
            new SeverityTraceSource("BridgeBlacklightConnectionsAutoBuilder", SourceLevels.Information);

        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            // A default host ID fails the assertion, so the terminal is only built for a real
            // remote device.
            PriroraAssert.Assert(remoteDeviceHostId != HostID.Default);
            return new Terminal(remoteDeviceHostId, RemoteTdmTerminalNumber);
        }
    }
}
