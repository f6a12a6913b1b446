using System.Diagnostics;
using System.ComponentModel.Composition;
using PRIRORA.DualDomainRouting;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.UtilsLib;

namespace Blacklight.Bridge
{
    /// <summary>
    /// Handles the building of TDM connections on Bridge configured Blacklight ports.
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent))]
    class BridgeBlacklightConnectionsAutoBuilder : TdmConnectionsAutoBuilder, IBlacklightBridgeInitComponent
    {
        /// <summary>The index of the port to use for routing in/out of this device</summary>
        public const int PortIndex = 1;

        readonly SeverityTraceSource _Trace = new SeverityTraceSource("BridgeBlacklightConnectionsAutoBuilder", SourceLevels.Information);

        /// <summary> Initialises a new instance of the <see cref="BridgeBlacklightConnectionsAutoBuilder"/> class. </summary>
        [ImportingConstructor]
        public BridgeBlacklightConnectionsAutoBuilder(
            ConfiguredBridgeDeviceDetector bridgeConfiguredBridgeDeviceDetector,
            LocalHostBlacklightConnectionFactory localHostBlacklightConnectionFactory
        ) :
            base(bridgeConfiguredBridgeDeviceDetector, localHostBlacklightConnectionFactory)
        {
        }

        /// <summary> Gets a reference to the Trace source for this connections builder. </summary>
        protected override SeverityTraceSource Trace
        {
            get { return _Trace; }
        }

        /// <summary>
        /// Overridden GetRemoteTdmTerminal
        /// </summary>
        /// <param name="remoteDeviceHostId">The host of the remote device.</param>
        /// <returns>The terminal on the remote device.</returns>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            // The default host ID is not valid for a remote terminal.
            PriroraAssert.Assert(remoteDeviceHostId != HostID.Default);

            // We are any remote: assume that the control logic and D2D configuration supllies the remote.
            return new Terminal(remoteDeviceHostId, PortIndex);
        }
    }
}
