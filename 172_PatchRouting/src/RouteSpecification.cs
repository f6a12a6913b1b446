/*
 * Holds a fixed pair of source and destination addresses, which is the unit used for route
 * requests.
 */
namespace PatchRouting
{
	using PRIRORA.SolraLor;
	using PRIRORA.UtilsLib;

	internal class RouteSpecification
    {
        private readonly Address source;
        private readonly Address destination;

        public RouteSpecification(Address source = default, Address destination = default)
        {
            // Either address may be left default, but not both.
            PriroraAssert.Assert(source != default(Address) || destination != default(Address));

            this.source = source;
            this.destination = destination;
        }

        public Address SourceAddress => this.source;

        public Address DestAddress => this.destination;
	}
}
