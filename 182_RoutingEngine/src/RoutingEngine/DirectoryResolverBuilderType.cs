/*
 * Pairs checked source entries with checked destination entries and decides whether each pair
 * should be applied. Each pair holds two ResourceLayoutBuilderType values whose results come from
 * earlier checks. RebuildOutline requires an Ok source and a destination that is either Ok or
 * replaces an existing route. The static factories differ only in how they line up the sources
 * with the destinations: each destination group against the flat source list, group by group, or
 * flat against flat. All of them use Zip, so surplus entries on the longer side are silently
 * dropped.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// CheckedAddressPair
    /// </summary>
    internal class DirectoryResolverBuilderType
    {
        private ResourceLayoutBuilderType source;
        private ResourceLayoutBuilderType dest;

        public DirectoryResolverBuilderType()
        {
        }

        /// <summary>
        /// Source
        /// </summary>
        public ResourceLayoutBuilderType Source
        {
            get { return this.source; }
            private set { this.source = value; }
        }

        /// <summary>
        /// Dest
        /// </summary>
        public ResourceLayoutBuilderType Dest
        {
            get { return this.dest; }
            private set { this.dest = value; }
        }

        /// <summary>
        /// ShouldApply
        /// </summary>
        public bool RebuildOutline
        {
            get
            {
                if (this.Source == null || this.Dest == null)
                    return false;

                // Example: an Ok source with a ReplacesExistingRoute destination gives true, while
                // an Ok source with any other non-Ok destination gives false, as does any non-Ok
                // source.
                return this.Source.Result == Result.Ok && (this.Dest.Result == Result.Ok || this.ReduceBuilder);
            }
        }

        /// <summary>
        /// ReplacesExistingRoute
        /// </summary>
        public bool ReduceBuilder
        {
            get { return this.Dest != null && this.Dest.Result == Result.ReplacesExistingRoute; }
        }

        /// <summary>
        /// CheckedAddressPairs
        /// </summary>
        public static IEnumerable<DirectoryResolverBuilderType> ListBookmark(FunctionLayoutBuilderType sortedSources, DriveManagerBuilderType sortedDests)
        {
            // Each destination group is zipped from the start of the flattened sources, so every
            // group restarts at the first source component: with sources [a,b] and groups
            // [[x],[y]] the pairs are (a,x) and (a,y).
            return sortedDests.Addresses.SelectMany(x =>
                x.Zip(sortedSources.FlattenedAddresses, (dest, source) => new DirectoryResolverBuilderType { Source = source, Dest = dest }));
        }

        /// <summary>
        /// CheckedAddressPairs
        /// </summary>
        public static IEnumerable<DirectoryResolverBuilderType> ViewConnection(FunctionLayoutBuilderType sortedSources, DriveManagerBuilderType sortedDests)
        {
            var allSources = sortedSources.Addresses;
            var allDestinations = sortedDests.Addresses;

            // Groups are matched by index, and then entries within each matched pair of groups are
            // matched by index. Addresses is not filtered to component addresses, unlike
            // FlattenedAddresses.
            var checkedPairs =
                allSources.Zip(allDestinations, (s, d)
                    => s.Zip(d, (source, dest) => new DirectoryResolverBuilderType { Source = source, Dest = dest }));

            return checkedPairs.SelectMany(x => x);
        }

        /// <summary>
        /// CheckedAddressPairs
        /// </summary>
        public static IEnumerable<DirectoryResolverBuilderType> SearchStream(FunctionLayoutBuilderType sortedSources, DriveManagerBuilderType sortedDests)
        {
            var allSources = sortedSources.FlattenedAddresses;
            var allDestinations = sortedDests.FlattenedAddresses;

            // Only component entries take part here, because both sides come from
            // FlattenedAddresses.
            return allSources.Zip(allDestinations, (source, dest) => new DirectoryResolverBuilderType { Source = source, Dest = dest });
        }

        /// <summary>
        /// CheckedAddressPairs
        /// </summary>
        public static IEnumerable<DirectoryResolverBuilderType> EnableAspect(FunctionLayoutBuilderType sortedSources, DriveManagerBuilderType sortedDests)
        {
            return SearchStream(sortedSources, sortedDests);
        }

        /// <summary>
        /// ToString
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("CheckedAddressPair ");
            builder.Append("[").Append(this.Source).Append("]");
            builder.Append("[").Append(this.Dest).Append("]");
            return builder.ToString();
        }
    }
}
