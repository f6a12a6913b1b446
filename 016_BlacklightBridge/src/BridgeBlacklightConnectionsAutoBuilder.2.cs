/*
 * Exports this builder as a Blacklight Bridge init component for MEF, handing the bridge device
 * detector and local-host connection factory to the TDM connections auto-builder base. It adds
 * only two overrides: the class's own trace source, and the terminal used for a remote TDM device.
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
using PriroraAssert = PRIRORA.UtilsLib.PriroraAssert;

namespace Blacklight.Bridge
{
    /// <summary>
    ///     Reconfigures system to Bridge upon transition to Bridge of at least 1 Blacklight device.
    /// </summary>
    [Export(typeof(IBlacklightBridgeInitComponent))]
    internal class BridgeBlacklightConnectionsAutoBuilder : TdmConnectionsAutoBuilder, IBlacklightBridgeInitComponent
    {
        /// <summary>
        /// Every remote TDM terminal built here uses this terminal number.
        /// </summary>
        public const int RemoteTerminalNumber = 1;

        /// <summary>
        /// Named after the class and filtered at Information level; it is exposed to the base
        /// through the Trace override.
        /// </summary>
        private readonly SeverityTraceSource trace =
            new SeverityTraceSource("BridgeBlacklightConnectionsAutoBuilder", SourceLevels.Information);

        [ImportingConstructor]
        public BridgeBlacklightConnectionsAutoBuilder(ConfiguredBridgeDeviceDetector deviceDetector,
            LocalHostBlacklightConnectionFactory connectionFactory) :
            base(deviceDetector, connectionFactory)
        {
        }

        protected override SeverityTraceSource Trace => trace;

        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            // Precondition: a real host is required, because a default HostID would identify no
            // remote device.
            PriroraAssert.Assert(remoteDeviceHostId != HostID.Default);

            // Pairs the remote host with the fixed terminal number, so a given host always maps to
            // the same terminal.
            return new Terminal(remoteDeviceHostId, RemoteTerminalNumber);
        }
    }
}
