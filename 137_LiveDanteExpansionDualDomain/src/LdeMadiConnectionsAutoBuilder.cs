/*
 * Adapts TdmConnectionsAutoBuilder to the LDE by supplying a trace source and a way to build a
 * remote device's MADI terminal from its host ID. The part is exported only under the
 * init-component contract, and it has no PartCreationPolicy attribute, so MEF's default policy
 * applies.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.DualDomainRouting;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.Severity;

namespace LiveDanteExpansion.DualDomain
{
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    internal sealed class LdeMadiConnectionsAutoBuilder 
        : TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent
    {
        /// <summary>
        /// Each instance creates its own trace source named MadiConnectionsAutoBuilder, which logs
        /// at Information level and above.
        /// </summary>
        private readonly SeverityTraceSource trace = new SeverityTraceSource("MadiConnectionsAutoBuilder", SourceLevels.Information);

        [ImportingConstructor]
        private LdeMadiConnectionsAutoBuilder(
            ConfiguredLiveDanteExpansionDetector configuredLiveDanteExpansionIoSpecifier,
            LocalHostMadiConnectionFactory localHostMadiConnectionFactory)
            : base(configuredLiveDanteExpansionIoSpecifier, localHostMadiConnectionFactory)
        {
        }

        protected override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        /// <summary>
        /// Remote terminals use the same fixed connection instance as local LDE terminals, because
        /// both go through BuildMadiTerminalAtLiveDanteExpansionDevice.
        /// </summary>
        protected override Terminal GetRemoteTdmTerminal(HostID remoteDeviceHostId)
        {
            return remoteDeviceHostId.BuildMadiTerminalAtLiveDanteExpansionDevice();
        }
    }
}
