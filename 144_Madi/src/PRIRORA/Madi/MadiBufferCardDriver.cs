/*
 * Represents a whole MADI buffer card as a range of main-rank port drivers. The constructor builds
 * one MainDspCorePrimaryMadiPortDriver per connector, numbered by position on the card. It marks
 * the card's regularity as per MADI card. It then configures every port of the range for parallel
 * redundancy. All cards share one port-naming environment, which produces the "Port N" names.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Madi
{
    public class MadiBufferCardDriver : MadiPortRangeDriver
    {
        /// <summary>
        /// GroupedMadiBufferCardHelper uses this value as the port offset for the second card of a
        /// pair.
        /// </summary>
        public const int MaxPortsPerMadiBufferCard = 4;
        /// <summary>
        /// This static instance holds no state and is shared by every port driver that any card
        /// creates.
        /// </summary>
        private static readonly global::Madi.NetworkSettingsDriveConverter TheMadiPortEnvironment = new global::Madi.NetworkSettingsDriveConverter();

        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("Madi.MadiBufferCard");
         
        /// <summary>
        /// Constructor for a driver that represents the whole card
        /// </summary>
        /// <param name="index">our index in the network</param>
        /// <param name="madiConnectors">The MADI ports that this card owns.</param>
        public MadiBufferCardDriver(int index, IEnumerable<MadiConnector> madiConnectors)
            : base(index, JoinXmlFileAndAddCommand(madiConnectors), RedundancyRank.Main)
        {
            // Per-card regularity is the numbering that GroupedMadiBufferCardHelper expects when
            // it computes group numbers.
            Regularity = AssignerRegularity.PerMadiCard;
            foreach (MadiPortDriver port in MadiPorts)
            {
                port.ConfigureRedundancy(RedundancyScheme.Parallel, false, null);
            }
        }

        /// <summary>
        /// Runs before the base constructor, so it must be static.
        /// </summary>
        private static IEnumerable<PrimaryMadiPortDriver> JoinXmlFileAndAddCommand(IEnumerable<MadiConnector> madiConnectors)
        {
            PriroraAssert.Assert(madiConnectors != null, "madiConnectors != null");
            // Select is deferred. Drivers are created only when the sequence is enumerated, with
            // IndexOnHost equal to the connector's zero-based position, and each enumeration
            // creates a fresh set.
            return madiConnectors.Select((madiConnector, i) => new MainDspCorePrimaryMadiPortDriver(new MadiPortNetDomains(madiConnector), TheMadiPortEnvironment) { IndexOnHost = i });

        }
        public sealed override string ShortClassification
        {
            get { return "MADI"; }
        }

        public override SeverityTraceSource Trace
        {
            get { return TraceSource; }
        }

    }
}
