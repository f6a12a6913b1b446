/*
 * Joins validated sources and destinations into candidate routes and decides whether each pair can
 * be routed. Pair matches the flattened source and destination lists by position. IsRoutable
 * requires an Ok source and a destination that is either Ok or replaces an existing route. The
 * decorated string looks up both domains so that traces can show them by name.
 */
namespace PRIRORA.RoutingEngine
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using SolraLor;
    using SolraLor.Domains;

    using UtilsLib;

    internal class ValidatedAddressPair : INetDecoratable
    {
        private ValidatedAddress source;
        private ValidatedAddress dest;

        public ValidatedAddress Source
        {
            get { return this.source; }

            // The setters are private, so pairs can only be built through Pair.
            private set { this.source = value; }
        }

        public ValidatedAddress Dest
        {
            get { return this.dest; }

            private set { this.dest = value; }
        }

        public bool IsRoutable
        {
            get
            {
                if (null == this.Source || null == this.Dest)
                {
                    return false;
                }
                // The only non-Ok destination result accepted is ReplacesExistingRoute; any other
                // destination result, and any non-Ok source result, makes the pair unroutable.
                return this.Source.Result == Result.Ok && (this.Dest.Result == Result.Ok || this.ReplacesExistingRoute);
            }
        }

        public bool ReplacesExistingRoute
        {
            get { return null != this.Dest && this.Dest.Result == Result.ReplacesExistingRoute; }
        }

        /// <summary>
        /// Zip pairs items by position and stops at the shorter list; for example, three sources
        /// and two destinations give two pairs, and the third source is dropped.
        /// </summary>
        public static IEnumerable<ValidatedAddressPair> Pair(ValidatedSources sources, ValidatedDestinations destinations)
        {
            PriroraAssert.Assert(sources != null);
            PriroraAssert.Assert(destinations != null);
            // The asserts run at call time, but the pairs themselves are created only as the
            // result is enumerated.
            return
                sources.FlattenedAddresses.Zip(
                    destinations.FlattenedAddresses,
                    (source, dest) => new ValidatedAddressPair { Source = source, Dest = dest });            
        }

        public override string ToString()
        {
            return
                new StringBuilder().Append("ValidatedAddressPair ").Append("[").Append(this.Source).Append("]").Append("[").Append(this.Dest).Append("]").ToString();
        }

        public string ToDecoratedString(NetManager netManager, DecoratedStringFlags flags)
        {
            // Each address is looked up through the domains manager, so the output shows the
            // domain found for it rather than the raw address.
            return
                new StringBuilder().Append("ValidatedAddressPair ").Append("[").Append(netManager.Domains.Lookup(this.Source.Address)).Append("]").Append(
                    "[").Append(netManager.Domains.Lookup(this.Dest.Address)).Append("]").ToString();
        }
    }
}
