/*
 * Plugs the bridge into the shared TDM connection auto-building logic as an exported init
 * component. The base class gets the configured device tracker and the local host connection
 * factory. This class adds only its own trace source and the rule that a remote device's TDM
 * terminal is unit 1 on that device's host.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;

using PRIRORA.Blacklight;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Blacklight.Bridge.Config;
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
        public const int RemoteTerminalUnit = 1;

        /// <inheritdoc />
        protected override SeverityTraceSource Trace => trace;

        [ImportingConstructor]
        public BridgeBlacklightConnectionsAutoBuilder(
            ConfiguredBridgeDeviceDetector tracker,
            LocalHostBlacklightConnectionFactory builder )
            : base( tracker, builder ) { }

        /// <inheritdoc />
        protected override Terminal GetRemoteTdmTerminal( HostID remoteDeviceHostId )
        {
            // The default host ID is rejected by assertion, so a terminal is only built for an
            // explicitly identified remote host.
            PriroraAssert.Assert( remoteDeviceHostId != HostID.Default );
            return new Terminal( remoteDeviceHostId, RemoteTerminalUnit );
        }

        private readonly SeverityTraceSource trace =
            new SeverityTraceSource( nameof( BridgeBlacklightConnectionsAutoBuilder ), SourceLevels.Information );
    }
}
