using System;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Connections;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.BulkIO
{
    /// <summary>
    /// Generic implementation of a MADI audio Host that provides Sub-host for connection.
    /// </summary>
    public class MadiCard : BulkIOCard
    {
        /// <summary>
        /// The TraceSource that is available for clients to use to trace
        /// diagnostic messages.
        /// </summary>
        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MadiCard", diagnostics: true);
        /// <summary>
        /// Sealed so every derived MADI card reports the same classification.
        /// </summary>
        public override sealed string ShortClassification { get { return "MADI"; } }
        /// <summary>
        /// Upper limit on ports for a MADI card.
        /// </summary>
        public const Int32 MaxPorts = 4;
        public override SeverityTraceSource Trace
		{
			get { return MadiCard.trace;}
		}private static PrimaryPort CreateBulkIOPort(ConnectorPair subHost, int indexOnCard)
        {
            var p = new PrimaryPort(subHost);
            p.IndexOnCard = indexOnCard;
            return p;
        }
    }
}
