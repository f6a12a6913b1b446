/*
 * Adapts the shared TDM connection auto-builder to the Blacklight bridge. The constructor passes
 * the configured device detector and the local-host connection factory to the base class, which
 * calls back through Trace for logging and GetRemoteTdmTerminal to name the far end of a
 * connection.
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
    internal class BlacklightTdmConnectionsAutoBuilder : TdmConnectionsAutoBuilder, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Every remote TDM terminal built here uses this parameter set, whichever remote host it
        /// points at.
        /// </summary>
        public const int TdmConnectionParameterSet = 1;
        private readonly SeverityTraceSource trace = new SeverityTraceSource("BridgeBlacklightConnectionsAutoBuilder", SourceLevels.Information);

        [ImportingConstructor]
        public BlacklightTdmConnectionsAutoBuilder(ConfiguredBridgeDeviceDetector deviceDetector,
            LocalHostBlacklightConnectionFactory connectionFactory)
           : base(deviceDetector, connectionFactory)
        {
        }

        protected override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        /// <summary>
        /// The assert rejects HostID.Default, so callers must pass a resolved remote host.
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            PriroraAssert.Assert(remoteDeviceHostId != HostID.Default);
            return new Terminal(remoteDeviceHostId, TdmConnectionParameterSet);
        }
    }
}
