/*
 * Keeps a list of routing query results in step with a freshly received set and picks routable
 * entries from a domain tree. RemoveOrphans and AddAdoptees compare entries by AddressString.
 * Orphans are dropped and the newly seen entries are cloned into place, with both methods
 * returning what changed. PickRoutableRange walks a lineage array to find the target's parent and,
 * if needed, grandparent. It then yields the unrouted, visible, routable entries found among the
 * target's siblings or among the matching cousins' children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.Routing {
    public static class QueryResultExtensions {
        /// <summary>
        /// All of multiple mutually exclusive queries (and their matching serials) might have been downloaded, but we only build one list. 
        /// We must filter out ones that don't match, but only for the last query that we have received.
        /// </summary>
        public static RoutingQueryResult[] RemoveOrphans(this List<RoutingQueryResult> list, IEnumerable<RoutingQueryResult> argument) {
            // Addresses are read into an array once, so the lookup below does not enumerate the
            // argument again for each list item.
            var argumentAddresses = argument.Select(queryResult => queryResult.AddressString).ToArray();
            // The array is built before any removal, so the list is not changed while Where
            // enumerates it.
            var removedItems = list.Where(n => !argumentAddresses.Contains(n.AddressString)).ToArray();
            if(removedItems.Length > 0) {
                foreach(var removedItem in removedItems) {
                    list.Remove(removedItem);
                }
            }

            return removedItems;  
        }

        /// <summary>
        /// Entries are inserted at their position in the argument, in ascending order, so earlier
        /// inserts shift later ones. For example, with list [B] and argument [A,B,C], A goes to
        /// index 0, giving [A',B], and C's index 2 equals Count, so it is appended.
        /// </summary>
        public static RoutingQueryResult[] AddAdoptees(this List<RoutingQueryResult> list, IEnumerable<RoutingQueryResult> argument) {
            var existingAddresses = list.Select(queryResult => queryResult.AddressString).ToArray();
            var newNestedAddresses = argument
                .Select((domain, index) => new { domain, index })
                .Where(indexedDomain => !existingAddresses.Contains(indexedDomain.domain.AddressString))
                .ToArray();

            if(newNestedAddresses.Length > 0) {
                foreach(var newAddress in newNestedAddresses) {
                    // The list gets a deep clone, while the return value holds the argument's own
                    // instances.
                    var adoptee = (RoutingQueryResult)newAddress.domain.DeepClone();
                    if(newAddress.index >= list.Count) {
                        list.Add(adoptee);
                    } else { 
                        list.Insert(newAddress.index, adoptee);
                    }
                }
            }

            return newNestedAddresses.Select(adoptee => adoptee.domain).ToArray();
        }
        
        /// <summary>
        /// picks all cousins and self. Excludes hidden domains.
        /// </summary>
        /// <param name="lineageOfTarget">Parsed from left to right. At the end of the range is this domain.</param>
        public static IEnumerable<RoutingQueryResult> PickRoutableRange(this RoutingQueryResult target, IEnumerable<RoutingQueryResult> lineageOfTarget) {
            var lineageArray = lineageOfTarget.ToArray();
            if(lineageArray.All(d => d.AddressString != target.AddressString)) {
                throw new ArgumentException("Provided lineage does not contain target", nameof(lineageOfTarget));
            }

            // Only ancestors before the target in the lineage are searched, and the first one
            // whose Nested contains the target is taken as its parent.
            var parentOfTarget = lineageArray.TakeWhile(d => d.AddressString != target.AddressString).FirstOrDefault(d => d.Nested != null && d.Nested.Contains(target));
            if(parentOfTarget == null) {
                throw new ArgumentException("Provided lineage does not contain parent of target", nameof(lineageOfTarget));
            }

            IEnumerable<RoutingQueryResult> cousins;
            switch(parentOfTarget.Arrangement) {
                case Arrangement.Contiguous: {
                    // A contiguous parent yields the target itself and every sibling after it, in
                    // Nested order.
                    cousins = parentOfTarget.Nested.SkipWhile(child => child.AddressString != target.AddressString);
                    break;
                }
                default: {
                    var parentOfParentOfTarget = lineageArray
                        .TakeWhile(ancestor => ancestor.AddressString != parentOfTarget.AddressString)
                        .FirstOrDefault(ancestor => ancestor.Nested != null && ancestor.Nested.Contains(parentOfTarget));

                    if(parentOfParentOfTarget != null) {
                        // The parent and the siblings that follow it under the grandparent are
                        // used.
                        var cousinsOfParent = parentOfParentOfTarget.Nested.SkipWhile(n => n != parentOfTarget);
                        //                     Sibling         of       Parent          of          Target
                        var matchingSiblingsOfParent = cousinsOfParent.Select(siblingOfParent => siblingOfParent.Nested.FirstOrDefault(d => d.DisplayName == target.DisplayName)).WhereNotNull();
                        // A sibling of the parent with a null Nested, or with no child sharing the
                        // target's DisplayName, adds nothing. The entries taken are the children
                        // of each matched child.
                        cousins = matchingSiblingsOfParent.SelectMany(cousinOfTarget => cousinOfTarget.Nested).WhereNotNull();
                    } else {
                        // Without a grandparent in the lineage, the non-contiguous case yields
                        // nothing.
                        yield break;
                    }

                    break;
                }
            }

            // Entries that are already routed or are hidden are dropped, whichever branch chose
            // them.
            foreach(var cousinOfTarget in cousins.Where(d => d.SubjectIsRoutable && !d.SubjectIsRouted).Where(d => !d.IsHidden)) {
                yield return cousinOfTarget;
            }
        }
    }
}
