using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Generic implementation of a card containing multiple connectors.
    /// </summary>
    public sealed class GenericBulkIOCard : BulkIOCard
    {
        /// <summary>
        /// Returns the name captured in className rather than a fixed string, unlike MadiCard.
        /// </summary>
        public override string ShortClassification { get { return this.className; } }
        /// <summary>
        /// The TraceSource that is available for clients to use to trace
        /// diagnostic messages.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            SeverityTraceSource.RebuildNode<GenericBulkIOCard>(diagnostics: true);
        public override SeverityTraceSource Trace
        {
            get { return GenericBulkIOCard.trace; }
        }
        readonly string className;
        /// <summary>
        /// Ports built here are not associated with the host card, which is the one difference from
        /// MadiCard's port factory.
        /// </summary>
        private static PrimaryPort CreateBulkIOPort(ConnectorPair subHost, int indexOnCard)
        {
            var p = new PrimaryPort(subHost);
            p.IndexOnCard = indexOnCard;
            p.AssociateWithHostCard = false;
            return p;
        }
    }
}
