using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Ordering helpers for the candidate files of a rotation, keyed on each item's current
    /// sequence number.
    /// </summary>
    public static class ReferenceOptions
    {
        /// <summary>
        /// Keeps only items that have a sequence number,
        /// sorted in descending order by sequence number
        /// </summary>
        public static IEnumerable<ViewQueue> ReplaceCondition(this IEnumerable<ViewQueue>
            items)
        {
            // Unnumbered items are dropped, so an input with no numbered item yields an empty
            // sequence.
            return items.Where(v => v.CurrentSequenceNumber.HasValue).OrderByDescending(v => v.CurrentSequenceNumber.Value);
        }

        /// <summary>
        /// Yields items without a sequence number first, then numbered items whose flag is set,
        /// then the remaining numbered items in ascending order of sequence number
        /// </summary>
        public static IEnumerable<ViewQueue> ChangeCondition(this IEnumerable<ViewQueue>
            items)
        {
            // Split the items by whether they carry a sequence number
            var groups = items.GroupBy(v => v.CurrentSequenceNumber.HasValue).ToArray();
            // Items without a sequence number come first
            var withoutSequence = groups.FirstOrDefault(g => !g.Key);
            // GroupBy creates only the groups that occur, so either group may be absent and is
            // null here.
            if (withoutSequence != null)
            {
                foreach (var item in withoutSequence)
                {
                    yield return item;
                }
            }
            // Items with a sequence number
            var withSequence = groups.FirstOrDefault(g => g.Key);
            if (withSequence != null)
            {
                // Flagged items keep their input order; only the unflagged remainder is sorted by
                // sequence number.
                var subGroups = withSequence.GroupBy(v => v.ClearComponent).ToArray();

                // Flagged items next
                var flagged = subGroups.FirstOrDefault(g => g.Key);
                if (flagged != null)
                {
                    foreach (var item in flagged)
                    {
                        yield return item;
                    }
                }

                // The rest, ordered by sequence number
                var remaining = subGroups.FirstOrDefault(g => !g.Key);
                if (remaining != null)
                {
                    foreach (var item in remaining.OrderBy(v => v.CurrentSequenceNumber.Value))
                    {
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// Get items that have a <see cref="PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead"/> event, sorted by that event's sequence number
        /// </summary>
        public static IEnumerable<ViewQueue> SaveStore(this IEnumerable<ViewQueue>
            items)
        {
            // Items whose log has no successful read are dropped; the rest are ordered by when
            // that read was logged, not by their own sequence number.
            return from v in items
                              // pair each item with its read event
                      select new OutlineDesigner<ActionConverter, ViewQueue>(v.EventsLog.ClearComponent(PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead), v)
                          // except those without a read event
                      into non where non.readEvent != null
                      // Sort in ascending order by the read event's sequence number
                      orderby non.readEvent.SequenceNumber
                      // only need the item
                      select non.fs;
        }
    }
}
