/*
 * Specialises TdmConnectionsAutoBuilder for LDE MADI connections. The base receives the
 * configured-LDE detector and a local-host MADI connection factory. This class supplies its own
 * trace source and maps a remote device's host ID to the MADI terminal at that LDE device. Unlike
 * most parts in these files it has no PartCreationPolicy attribute, so its sharing follows the
 * composition default.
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
using ConfiguredLiveDanteExpansionDetector = PRIRORA.LiveDanteExpansion.DualDomain.ConfiguredLiveDanteExpansionDetector;

namespace LiveDanteExpansion.DualDomain
{
    /// <summary>
    /// Builds and tracks MADI port bundle connections from this device to connecting LDE devices.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LdeMadiConnectionsAutoBuilder : TdmConnectionsAutoBuilder,
        ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// This is an instance field, so each instance creates its own trace source, and the Trace
        /// override returns it to the base.
        /// </summary>
        private readonly SeverityTraceSource trace =
            new SeverityTraceSource("MadiConnectionsAutoBuilder", SourceLevels.Information);

        [ImportingConstructor]
        private LdeMadiConnectionsAutoBuilder(
            ConfiguredLiveDanteExpansionDetector detector, LocalHostMadiConnectionFactory connectionFactory)
            : base(detector, connectionFactory)
        {
        }

        protected override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        /// <summary>
        /// The same extension builds the local terminal in LdeDeviceTerminalStreamsBuilder, so both
        /// ends are derived from a host ID in the same way.
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            return remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
