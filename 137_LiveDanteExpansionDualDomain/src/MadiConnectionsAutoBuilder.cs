/*
 * Automatically builds TDM connections over MADI for the configured LDE devices. The base auto
 * builder receives the LDE detector and the local-host MADI connection factory. This class
 * supplies only the trace source and the way to form the remote terminal from a host ID.
 */
namespace LiveDanteExpansion.DualDomain
{
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using PRIRORA.BulkIO;
    using PRIRORA.DualDomainRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.LiveDanteExpansion.Driver;
    using PRIRORA.LiveDanteExpansion.DualDomain;
    using PRIRORA.Madi;
    using PRIRORA.Severity;

    /// <summary>
    /// MADI connections auto builder.
    /// </summary>
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class MadiConnectionsAutoBuilder : TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// Each instance gets its own trace source, named after the class and logging at
        /// Information level.
        /// </summary>
        private readonly SeverityTraceSource trace = new(nameof(MadiConnectionsAutoBuilder), SourceLevels.Information);

        [ImportingConstructor]
        private MadiConnectionsAutoBuilder(ConfiguredLiveDanteExpansionDetector detector, LocalHostMadiConnectionFactory connectionFactory)
            : base(detector, connectionFactory)
        {
            // Nothing to do.
        }

        protected override SeverityTraceSource Trace => this.trace;

        /// <summary>
        /// The remote end is the MADI terminal at the LDE device with that host ID. The LDE
        /// terminal streams builder derives the same kind of terminal from a driver's host.
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId) => remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
    }
}
