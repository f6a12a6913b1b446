/*
 * Exports an init component that builds TDM connections through the base auto-builder, using the
 * bridge device detector and the local-host connection factory. It supplies its own trace source
 * and fixes remote terminals to terminal number 1.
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

namespace Blacklight.Bridge {
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class BridgeBlacklightConnectionsAutoBuilder : TdmConnectionsAutoBuilder, IBlacklightBridgeInitComponent {
        public const int RemoteTerminalNumber = 1;
        /// <summary>
        /// Named after the class and logging at Information level; exposed to the base through
        /// Trace.
        /// </summary>
        private readonly SeverityTraceSource trace = new SeverityTraceSource("BridgeBlacklightConnectionsAutoBuilder", SourceLevels.Information);

        [ImportingConstructor]
        public BridgeBlacklightConnectionsAutoBuilder(ConfiguredBridgeDeviceDetector deviceDetector, LocalHostBlacklightConnectionFactory connectionFactory)
            : base(deviceDetector, connectionFactory) { }

        protected override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        /// <summary>
        /// Asserts that a non-default host ID was given; every remote TDM terminal is
        /// RemoteTerminalNumber on that host.
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId) {
            PriroraAssert.Assert(remoteDeviceHostId != HostID.Default);
            return new Terminal(remoteDeviceHostId, RemoteTerminalNumber);
        }
    }
}
