/*
 * Exported init component that reuses TdmConnectionsAutoBuilder with the configured device
 * detector and the local host MADI connection factory. It supplies its own trace source and builds
 * each remote terminal from a device host ID, the same way AddinInvokerMethodTree does.
 */
using PRIRORA.BulkIO;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.Madi;
using PRIRORA.Severity;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.LiveDanteExpansion.Driver;
using PRIRORA.LiveDanteExpansion.DualDomain;

namespace LiveDanteExpansion.DualDomain
{
    [Export(typeof(ILiveDanteExpansionInitComponent))]
    sealed class TextFileOptionsMethodTree : TdmConnectionsAutoBuilder, ILiveDanteExpansionInitComponent
    {

        /// <summary>
        /// This is an instance field, so each instance creates its own trace source under this
        /// name, unlike the static one in TeltanexInvokerMethodTree.
        /// </summary>
        readonly SeverityTraceSource traceSource =
           new SeverityTraceSource("MadiConnectionsAutoBuilder", SourceLevels.Information);

        [ImportingConstructor]
        TextFileOptionsMethodTree(
            ConfiguredLiveDanteExpansionDetector detector,
            LocalHostMadiConnectionFactory connectionFactory )
            : base( detector, connectionFactory )
        {
        }

        #region Overridable

        protected override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        protected override Terminal GetRemoteTdmTerminal( HostID remoteDeviceHostId )
        {
            return HostExtensions.BuildMadiTerminalAtLiveDanteExpansionDevice( remoteDeviceHostId );
        }

        #endregion
    }
}
