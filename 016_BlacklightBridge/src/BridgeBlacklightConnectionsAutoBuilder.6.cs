/*
 * Supplies the Blacklight bridge's own TDM connections auto-builder and exports it to MEF as a
 * bridge init component. The imported device detector and connection factory go straight to the
 * base class. The Trace override lets the base class log through this class's trace source. When
 * the base class asks for a remote TDM terminal, the override pairs the given remote host ID with
 * a fixed terminal number.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.Blacklight.Bridge.Config;
using PRIRORA.BlacklightIIBridge.Driver;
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
        private readonly SeverityTraceSource trace
            = new SeverityTraceSource("BridgeBlacklightConnectionsAutoBuilder", SourceLevels.Information);

        /// <summary>
        /// Every remote TDM terminal built here uses this terminal number.
        /// </summary>
        public const int RemoteTdmTerminalNumber = 1;

        [ImportingConstructor]
        public BridgeBlacklightConnectionsAutoBuilder(ConfiguredBridgeDeviceDetector deviceDetector,
            LocalHostBlacklightConnectionFactory connectionFactory)
            : base(deviceDetector, connectionFactory)
        {
        }

        protected override SeverityTraceSource Trace
        {
            get
            {
                return trace;
            }
        }

        /// <summary>
        /// The host ID must not be HostID.Default, which the assert checks. The returned terminal
        /// always carries RemoteTdmTerminalNumber, so a device with host ID H maps to terminal (H,
        /// 1).
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            PriroraAssert.Assert(remoteDeviceHostId != HostID.Default);
            return new Terminal(remoteDeviceHostId, RemoteTdmTerminalNumber);
        }
    }
}
