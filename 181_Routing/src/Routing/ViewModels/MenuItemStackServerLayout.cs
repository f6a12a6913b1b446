/*
 * Extension helpers for trees of SymbolTypeServerLayout choosers built from routing query results.
 * They wrap results into choosers, fold new results into an existing tree and recompute each
 * chooser's routed-to-children and all-children-routed flags. They also pick which chooser should
 * take focus and find the chain of choosers that leads to a given address.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using RoutingQueryResult = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingQueryResult;

namespace Routing.ViewModels
{
    public static class MenuItemStackServerLayout
    {
        #region  IEnumerable<SymbolTypeServerLayout>

        /// <summary>
        /// Being an iterator, the null check runs only once enumeration starts, and a null input
        /// then yields nothing instead of throwing.
        /// </summary>
        public static IEnumerable<SymbolTypeServerLayout> DisconnectAspect(this IEnumerable<RoutingQueryResult> results, bool flag = true)
        {
            if (results == null)
            {
                yield break;
            }
            foreach (var result in results.LoadPage())
            {
                yield return new SymbolTypeServerLayout(result, flag);
            }
        }

        #endregion  // IEnumerable<SymbolTypeServerLayout>

        #region  IEnumerable<RoutingQueryResult>

        public static IEnumerable<RoutingQueryResult> QuoteReference(this IEnumerable<SymbolTypeServerLayout> choosers)
        {
            return choosers.Select(chooser => chooser.MostNestedWrappedQueryResult);
        }

        #endregion  // IEnumerable<RoutingQueryResult>

        #region  IEnumerable<SymbolTypeServerLayout>

        public static void UncheckMethod(this IEnumerable<SymbolTypeServerLayout> choosers)
        {
            foreach (var chooser in choosers.PrintStub())
            {
                // This reads the descendants' own SubjectIsRoutedToAnyChildren, so the result
                // depends on those flags already being current when this chooser is visited.
                chooser.SubjectIsRoutedToAnyChildren = chooser.DeployIcon().Any(descendant => descendant.SubjectIsRouted || descendant.SubjectIsRoutedToAnyChildren);
                var children = chooser.ChildDomains;
                // A null or empty child list gives false here, although All alone would return
                // true for an empty list.
                chooser.AllChildrenAreRouted = children != null && children.Count > 0 && children.All(child => child.AnyIsRouted);
            }
        }

        #endregion  // IEnumerable<SymbolTypeServerLayout>

        #region  SymbolTypeServerLayout

        public static bool GenerateDockingPane(this SymbolTypeServerLayout chooser)
        {
            return chooser.SubjectIsRoutable && !chooser.SubjectIsRouted && !chooser.SubjectIsRoutedToAnyChildren;
        }

        #endregion  // SymbolTypeServerLayout

        #region  IList<SymbolTypeServerLayout>

        /// <summary>
        /// Precedence is: empty list gives null, then an already selected chooser, then a lone
        /// chooser, then the single routed chooser, then the single chooser routed to children. For
        /// example, with three unselected choosers of which two are routed, the routed count is 2,
        /// so the choice falls to the routed-to-children test.
        /// </summary>
        public static SymbolTypeServerLayout DisableWindow(this IList<SymbolTypeServerLayout> choosers, TraceSource trace)
        {
            if (choosers.Count == 0)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: No domains.");
                return null;
            }
            var selected = choosers.FirstOrDefault(chooser => chooser.IsSelected);
            if (selected != null)
            {
                trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: Returning {0} (already selected).", selected);
                return selected;
            }


            if (choosers.Count == 1)
            {
                var onlyChoice = choosers[0];
                trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: Returning {0} (only choice).", onlyChoice);
                return onlyChoice;
            }
            var routed = choosers.Where(chooser => chooser.SubjectIsRouted).ToArray();
            if (routed.Length == 1)
            {
                var onlyRouted = routed[0];
                trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: Returning {0} (only one routed).", onlyRouted);
                return onlyRouted;
            }
            var routedToChildren = choosers.Where(chooser => chooser.SubjectIsRoutedToAnyChildren).ToArray();
            if (routedToChildren.Length == 1)
            {
                var onlyRoutedToChildren = routedToChildren[0];
                trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: Returning {0}.", onlyRoutedToChildren);
                return onlyRoutedToChildren;
            }
            trace.TraceEvent(TraceEventType.Verbose, 0, "FindNextFocused: Returning null (no single focus).");
            return null;
        }

        /// <summary>
        /// Only the last chooser is checked; it must be routable and not routed, and then its first
        /// routable wrapped result is returned, otherwise null.
        /// </summary>
        public static RoutingQueryResult ExitActivator(this IList<SymbolTypeServerLayout> choosers)
        {
            if (choosers.Count > 0)
            {
                var last = choosers[choosers.Count - 1];
                if (last.SubjectIsRoutable && !last.SubjectIsRouted)
                {
                    return last.WrappedQueryResults.FirstOrDefault(result => result.SubjectIsRoutable);
                }
            }
            return null;
        }

        public static void SortReference(this ICollection<SymbolTypeServerLayout> choosers, RoutingQueryResult result, bool flag = true)
        {
            // ToArray runs the whole search before any InsertBuilder call, so the matches are
            // fixed before the choosers change.
            var matches = choosers.DeployIcon().Where(chooser => chooser.ClearDockingPane(result)).ToArray();
            if (matches.Length > 0)
            {
                foreach (var match in matches)
                {
                    match.InsertBuilder(result);
                }
            }
            else if (result.IsHost())
            {
                choosers.Add(new SymbolTypeServerLayout(result, flag));
            }
        }

        /// <summary>
        /// Each result from LoadPage is counted through NetworkSetServerLayout.LoadPage, using
        /// ClearDockingPane as the match test and ChildDomains to descend, and the per-result
        /// counts are summed and cast to uint.
        /// </summary>
        public static uint CleanAddin(this IList<SymbolTypeServerLayout> choosers, IEnumerable<RoutingQueryResult> results)
        {
            return (uint)results.LoadPage().Sum(result => NetworkSetServerLayout.LoadPage<SymbolTypeServerLayout, RoutingQueryResult>(
                choosers,
                result,
                (chooser, candidate) => chooser.ClearDockingPane(candidate),
                chooser => chooser.ChildDomains));
        }

        #endregion  // IList<SymbolTypeServerLayout>

        #region  IEnumerable<SymbolTypeServerLayout>

        /// <summary>
        /// Yields the path from the first top-level chooser whose subtree holds the address down to
        /// the chooser that holds it. For example, if A's child B has a child C with that address,
        /// it yields A, B, C. A direct match yields only that chooser without searching its
        /// children, and no match yields nothing.
        /// </summary>
        public static IEnumerable<SymbolTypeServerLayout> AttachNode(this IEnumerable<SymbolTypeServerLayout> choosers, string address)
        {
            foreach (var chooser in choosers)
            {
                if (chooser.WrappedQueryResults.Any(result => result.AddressString == address))
                {
                    yield return chooser;
                    break;
                }
                var children = chooser.ChildDomains;
                if (children == null)
                {
                    continue;
                }
                var found = children.AttachNode(address).ToArray();
                if (found.Length <= 0)
                {
                    continue;
                }
                yield return chooser;
                foreach (var descendant in found)
                {
                    yield return descendant;
                }
                break;
            }
        }

        #endregion  // IEnumerable<SymbolTypeServerLayout>
    }
}
