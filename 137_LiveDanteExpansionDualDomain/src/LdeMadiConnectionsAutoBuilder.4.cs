/*
 * Specialises TdmConnectionsAutoBuilder for MADI, passing the configured-device detector and a
 * local-host MADI connection factory to the base. This class supplies only its trace source and
 * the way a remote device's TDM terminal is built from its host ID. It has no creation policy
 * attribute, unlike the other parts here.
 */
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

namespace LiveDanteExpansion.DualDomain
{
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    sealed class LdeMadiConnectionsAutoBuilder : TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent
    {
        [ImportingConstructor]
        LdeMadiConnectionsAutoBuilder(ConfiguredLiveDanteExpansionDetector deviceDetector, LocalHostMadiConnectionFactory connectionFactory)
            : base(deviceDetector, connectionFactory)
        {
        }

        /// <summary>
        /// Field initializers run before the base constructor, so this property already returns a
        /// non-null source if the base uses it during construction.
        /// </summary>
        override protected SeverityTraceSource Trace { get { return trace; } }
        readonly SeverityTraceSource trace = new SeverityTraceSource("MadiConnectionsAutoBuilder", SourceLevels.Information);

        override protected Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            // Uses the same host-ID mapping as LdeDeviceTerminalStreamsBuilder, so both sides name
            // the same MADI terminal.
            return remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
