/*
 * Builds a MADI port range from a sequence of connectors, with one primary port driver per
 * connector, and records the range's name, regularity and short classification.
 */
using PRIRORA.Severity;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA
{
	namespace BulkIO
	{
        public sealed class GenericMadiPortRangeDriver : MadiPortRangeDriver
        {
            /// <summary>
            /// A single trace source is shared by every instance and returned by Trace.
            /// </summary>
            static readonly SeverityTraceSource trace = new SeverityTraceSource("GenericMadiPortRangeDriver");

            static IEnumerable<PrimaryMadiPortDriver> CreatePortDrivers(IEnumerable<MadiConnector> madiConnectors)
            {
                // Select is lazy, so drivers are created when the base enumerates the sequence,
                // and again on any further enumeration. IndexOnHost is the connector's zero-based
                // position, and each driver has AssociateWithHost set to false.
                return madiConnectors.Select((connector, index) => new MainDspCorePrimaryMadiPortDriver(new MadiPortNetDomains(connector))
                {
                    IndexOnHost = index,
                    AssociateWithHost = false
                }
                );
            }

            public GenericMadiPortRangeDriver(string name, int index, IEnumerable<MadiConnector> madiConnectors, AssignerRegularity regularity, string shortClassification) : base(index, CreatePortDrivers(madiConnectors))
            {
                Name = name;
                this.shortClassification = shortClassification;
                Regularity = regularity;
            }

            public override string ShortClassification { get { return shortClassification; } }
            readonly string shortClassification;
            public override SeverityTraceSource Trace { get { return trace; } }
        }
	}
}
