using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Tagging;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    /// Extensions of <see cref="Slot"/>s.
    /// </summary>
    public static class SlotExtensions
    {
        #region Methods
        /// <summary>
        /// Filters an array of <see cref="Slot"/> by IO style.
        /// </summary>
        /// <param name="slots">Array to filter.</param>
        /// <param name="style">The IO style of the domains to filter by.</param>
        /// <returns>The array of domains that match the provided  style.</returns>
        public static Slot[] FilterByIoStyle(this Slot[] slots, IoStyle style)
        {
            // IoStyle.None disables filtering and hands back the same array instance, not a copy.
            if (style == IoStyle.None)
                return slots;

            // A slot matches only if every sub-domain has the style, so a slot with no sub-domains
            // always matches.
            return slots.Where(slot => slot.SubDomains.All(HasStyle)).ToArray();

          // Local function capturing style so the predicate can be passed as a method group to
          // All.
          bool HasStyle(Domain domain)
          => domain.Address.IOStyle == style;
        }

        /// <summary>
        /// Filters an array of <see cref="Slot"/> by the specified tags.
        /// </summary>
        /// <param name="slots">Array to filter.</param>
        /// <param name="tags">The tags the domains must have. If null, the domains without global tags are matched.</param>
        /// <param name="exclude">If false, only the domains that match the given <paramref name="tags"/> will be 
        /// returned. Otherwise, all domains except the ones that match <paramref name="tags"/> will be returned.</param>
        /// <returns>The array of domains that match the provided tags.</returns>
        public static IEnumerable<Slot> FilterByTags(this Slot[] slots, string[] tags, bool exclude)
        {
            // A null tags array is not "no filter": it selects slots carrying no global tags at
            // all.
            var matching = tags != null ?
                slots.Where(x => x.HasTags(tags)) :
                slots.Where(HasNoGlobalTags);

            // The result is lazy and is evaluated each time it is enumerated.
            if (!exclude)
                return matching;

            // Except also removes duplicate slots from the result, unlike the non-excluding
            // branch.
            return slots.Except(matching);
        }

        /// <summary>
        /// A slot whose Tags is null counts as having no global tags, because the comparison with
        /// true is false for null.
        /// </summary>
        static bool HasNoGlobalTags(Slot slot) => (slot as NetEntity).Tags?.OfType<GlobalTagReference>().Any() != true;
        #endregion
    }
}
