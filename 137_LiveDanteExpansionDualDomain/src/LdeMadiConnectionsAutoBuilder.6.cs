/*
 * Specializes TdmConnectionsAutoBuilder for LDE MADI. The base gets the configured-device detector
 * and the local-host MADI connection factory. This class supplies the trace source and maps a
 * remote host ID to that device's MADI terminal.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.Madi;
using PRIRORA.Severity;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// No PartCreationPolicy is given, so sharing follows the importer's request and the container
    /// default.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LdeMadiConnectionsAutoBuilder : 
        TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// Per-instance trace source at Information level, handed to the base through the Trace
        /// override.
        /// </summary>
        private readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("MadiConnectionsAutoBuilder", SourceLevels.Information);

        [ImportingConstructor]
        private LdeMadiConnectionsAutoBuilder(ConfiguredLiveDanteExpansionDetector detector, LocalHostMadiConnectionFactory connectionFactory)
            : base(detector, connectionFactory)
        {
        }

        protected override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        /// <summary>
        /// Uses the same terminal builder as LdeDeviceTerminalStreamsBuilder, so both refer to the
        /// same MADI terminal for a given host.
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            return remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
