/*
 * Pairs checked sources with checked destinations and decides whether each pair may be routed. The
 * static pairing methods read the grouped and the flattened address arrays from CheckedSources and
 * CheckedDestinations and match them position by position with Zip, so any surplus addresses on
 * the longer side are dropped silently. Each pair is built through an object initializer, which
 * can use the private setters only because it runs inside this class. Pair is the default entry
 * point and uses the flattened, component-only lists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal class CheckedAddressPair
    {
        private CheckedAddress source;
        private CheckedAddress dest;


        public CheckedAddressPair()
        {
        }

        public CheckedAddress Source
        {
            get { return source; }
            private set { source = value; }
        }

        public CheckedAddress Dest
        {
            get { return dest; }
            private set { dest = value; }
        }

        public bool IsAllowed
        {
            get
            {
                // A pair missing either side is never allowed, whatever the other side's result.
                if (Source == null || Dest == null)
                    return false;
                // The source must be Ok outright, while the destination may also be
                // ReplacesExistingRoute, the result SummingCapacityExtensions gives a Manager with
                // Low priority once summing capacity is used up.
                return Source.Result == Result.Ok && 
                    (Dest.Result == Result.Ok || ReplacesExistingRoute);
            }
        }

        public bool ReplacesExistingRoute
        {
            get { return Dest != null && Dest.Result == Result.ReplacesExistingRoute; }
        }

        public static IEnumerable<CheckedAddressPair> PairWithDestinationGroups(CheckedSources sources, CheckedDestinations destinations)
        {
            // Every destination group is zipped again from the start of the flattened sources:
            // groups [x,y] and [z] against sources [a,b,c] give (a,x), (b,y), (a,z).
            return destinations.Addresses.SelectMany(
                t => t.Zip(
                    sources.FlattenedAddresses,
                    (destinationAddress, sourceAddress) => new CheckedAddressPair
                    {
                        Source = sourceAddress,
                        Dest = destinationAddress
                    }));
        }

        public static IEnumerable<CheckedAddressPair> PairGroups(CheckedSources sources, CheckedDestinations destinations)
        {
            // Matches source group i with destination group i, then zips inside each group and
            // concatenates: [[a,b],[c]] against [[x],[y,z]] gives (a,x) and (c,y). It uses the
            // unfiltered groups, so non-component addresses can appear here.
            return sources.Addresses.Zip(destinations.Addresses, ZipGroup).SelectMany(Identity);
        }

        public static IEnumerable<CheckedAddressPair> PairFlattened(CheckedSources sources, CheckedDestinations destinations)
        {
            // Only component addresses take part, since FlattenedAddresses is filtered; three
            // sources against two destinations give two pairs.
            return sources.FlattenedAddresses.Zip(destinations.FlattenedAddresses, CreateFlattenedPair);
        }

        public static IEnumerable<CheckedAddressPair> Pair(CheckedSources sources, CheckedDestinations destinations)
        {
            // Pair always delegates to the flattened strategy; the group-based methods are reached
            // only by calling them directly.
            return PairFlattened(sources, destinations);
        }

        public override string ToString()
        {
            return new StringBuilder()
                .Append("CheckedAddressPair ")
                .Append("[")
                .Append(Source)
                .Append("]")
                .Append("[")
                .Append(Dest)
                .Append("]")
                .ToString();
        }
        static IEnumerable<CheckedAddressPair> ZipGroup(CheckedAddress[] sourceGroup, CheckedAddress[] destinationGroup)
        {
            return sourceGroup.Zip(destinationGroup, CreatePair);
        }

        private static IEnumerable<CheckedAddressPair> Identity(IEnumerable<CheckedAddressPair> pairs)
        {
            return pairs;
        }

        private static CheckedAddressPair CreatePair(CheckedAddress sourceAddress, CheckedAddress destinationAddress)
        {
            return new CheckedAddressPair {Source = sourceAddress, Dest = destinationAddress};
        }

        private static CheckedAddressPair CreateFlattenedPair(CheckedAddress sourceAddress, CheckedAddress destinationAddress)
        {
            return new CheckedAddressPair {Source = sourceAddress, Dest = destinationAddress};
        }
    }
}
