/*
 * Exports an init component that builds MADI connections automatically by reusing
 * TdmConnectionsAutoBuilder with the imported detector and the local-host MADI connection factory.
 * It adds only its own trace source and how the remote terminal is found: the MADI terminal of the
 * Live Dante Expansion device with the given host ID.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.Madi;
using PRIRORA.Severity;
using Terminal = PRIRORA.SolraLor.Connections.Terminal;

namespace LiveDanteExpansion.DualDomain
{
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LdeMadiConnectionsAutoBuilder : TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent
    {
        private readonly SeverityTraceSource trace =
            new SeverityTraceSource("MadiConnectionsAutoBuilder", SourceLevels.Information);

        [ImportingConstructor]
        private LdeMadiConnectionsAutoBuilder(ConfiguredLiveDanteExpansionDetector detector,
                                       LocalHostMadiConnectionFactory connectionFactory)
            : base(detector, connectionFactory)
        {
        }

        protected override SeverityTraceSource Trace => trace;
        /// <summary>
        /// This uses the same host-ID helper as LdeDeviceTerminalStreamsBuilder, so both derive a
        /// device's MADI terminal the same way.
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            return remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
