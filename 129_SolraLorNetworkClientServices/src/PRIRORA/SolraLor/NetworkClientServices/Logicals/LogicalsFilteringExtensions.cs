using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Utils.ListOperations;

namespace PRIRORA.SolraLor.NetworkClientServices.Logicals
{
    /// <summary>
    ///     Extension methods for use with Logical Devices
    /// </summary>
    public static class LogicalsFilteringExtensions
    {
        /// <summary>
        ///     Filters the logicals by their <see cref="IoStyle" />.
        /// </summary>
        /// <param name="logicals">Logicals to filter.</param>
        /// <param name="ioStyle">The I/O style.</param>
        /// <returns>Filtered results</returns>
        public static Slot[] FilterLogicalsByIoStyle(this Slot[] logicals, IoStyle ioStyle)
        {
            // Unspecified returns the same array instance, not a copy, so callers must not mutate
            // the result. A host with no sub-domains passes any other style, because All is true
            // on an empty sequence.
            return ioStyle == IoStyle.Unspecified
                ? logicals
                : logicals.Where(
                    host => host.SubDomains.All(
                        domain => domain.Address.IOStyle == ioStyle)).ToArray();
        }

        /// <summary>
        ///     Filters the logicals by their tags.
        /// </summary>
        /// <param name="logicals">The logicals.</param>
        /// <param name="tagNames">The names of the tags to filter by or <c>null</c> for those without the tags.</param>
        /// <param name="invertFilter">Specify <c>true</c> to exclude logicals with the specified tags.</param>
        /// <returns>Filtered results</returns>
        /// <remarks>
        ///     <para>If a set of tags is specified, logicals with ANY of them will be included.</para>
        ///     <para>If <c>null</c> is specified, logicals with without any tags are included.</para>
        /// </remarks>
        public static IEnumerable<Slot> FilterLogicalsByTags(
            this Slot[] logicals,
            string[] tagNames,
            bool invertFilter)
        {
            IEnumerable<Slot> filteredLogicals;
            if (tagNames != null)
            {
                // Lazy query: it runs when enumerated, so later changes to the array or to a
                // host's tags show up in the result.
                filteredLogicals = logicals.Where(host => host.HasTags(tagNames));
            }
            else
            {
                // With a null tag list the filter means "untagged", so inverting it yields every
                // logical that has at least one global tag.
                filteredLogicals = logicals.Where(host => HasNoTags(host));
            }

            // Except compares by Slot equality and drops duplicates, so an inverted result holds
            // each distinct logical once even if the input repeats one.
            return invertFilter ? logicals.Except(filteredLogicals) : filteredLogicals;
        }

        /// <summary>
        ///     Whether logical host has no tags.
        /// </summary>
        /// <param name="host">Host to consider.</param>
        /// <returns>Whether host has no global tags.</returns>
        private static bool HasNoTags(Slot host)
        {
            var tags = host.Tags;
            // Only GlobalTagReference entries count; a host whose tags are all of other kinds is
            // treated as untagged.
            return tags == null || !tags.OfType<GlobalTagReference>().Any();
        }
    } // class
}
