namespace Routing.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Routing.ViewModels;
    using PRIRORA.Routing.ViewModels.ResultPicking;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Extensions for a <see cref="SelectionChange{T}"/> of
    /// <see cref="RoutingQueryResultViewModel"/> items.
    /// </summary>
    internal static class SelectionChangeExtensions
    {
        /// <summary>
        /// True if the list being visited has a parent list whose first selected item
        /// has a horizontal nested arrangement and more than one child domain.
        /// </summary>
        /// <param name="selectionsOperation">
        /// The selection change being visited.
        /// </param>
        public static bool HasSelectedHorizontalParent(this SelectionChange<RoutingQueryResultViewModel> selectionsOperation)
        {
            // True only when the selected parent is arranged horizontally and has at least two
            // child domains.
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");

            if (!selectionsOperation.TargetListHasParent)
            {
                // There's no parent that could have a real change in selection.
                return false;
            }

            // Only the first selected item in the parent list is checked.
            var selectedParent = selectionsOperation.ParentList.FirstOrDefault(y => y.IsSelected);
            if (selectedParent == null)
            {
                // There's no ancestor that has a selection.
                return false;
            }

            // MostNestedWrappedQueryResult is dereferenced without a null check.
            if (selectedParent.MostNestedWrappedQueryResult.ArrangementOfNested != IODevice.Arrangement.Horizontal)
            {
                return false;
            }

            // If the parent's query results has at least two items...
            var childDomains = selectedParent.ChildDomains;
            // With a null or single-item ChildDomains, the result is false.
            return childDomains != null && childDomains.Count > 1;
        }

        /// <summary>
        /// When more than two items of the
        /// <see cref="SelectionChange{T}.TargetList"/> are selected, deselects the
        /// surplus ones (see <see cref="DeselectOthers"/>).
        /// </summary>
        /// <param name="selectionsOperation">
        /// The selection change being visited.
        /// </param>
        /// <param name="address">
        /// The address whose items stay selected.
        /// </param>
        public static void LimitSelection(this SelectionChange<RoutingQueryResultViewModel> selectionsOperation, PRIRORA.SolraLor.Address address)
        {
              PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");

            // Up to two selected items are allowed. A third triggers DeselectOthers, which keeps
            // items just added and items at the given address.
            if (selectionsOperation.TargetList.Count(item => item.IsSelected) > 2)
            {
                selectionsOperation.DeselectOthers(address);
                return;
            }
        }

        /// <summary>
        /// Deselects each selected item in the target list unless it was just added or its most
        /// nested result has the given address.
        /// </summary>
        public static void DeselectOthers(this SelectionChange<RoutingQueryResultViewModel> selectionsOperation, PRIRORA.SolraLor.Address address) 
        {
            PriroraAssert.Assert(selectionsOperation != null, "selectionsOperation != null");

            // Deselect every selected item that was not just added to the selection and
            // whose address differs from the specified address.
            foreach (var item in selectionsOperation
                .TargetList
                .Where(result => result.IsSelected)
                .Where(result => !selectionsOperation.IsInAddedSelections(result))
                .Where(result => !result.MostNestedWrappedQueryResult.Address.Equals(address)))
            {
                // Setting IsSelected while the Where chain is still running over TargetList is
                // possible because only the property changes, not the list itself.
                item.IsSelected = false;
            }
        }
    }

    /// <summary>
    /// Picks the most nested wrapped query results of a collection of
    /// <see cref="RoutingQueryResultViewModel"/> instances.
    /// </summary>
    internal class NestedQueryResultsPicker : IPicksQueryResults, IDisposable
    {
        private readonly IEnumerable<RoutingQueryResultViewModel> queryResultViewModels;

        public NestedQueryResultsPicker(IEnumerable<RoutingQueryResultViewModel> queryResultViewModels)
        {
            this.queryResultViewModels = queryResultViewModels;
        }

        /// <summary>
        /// Returns the most nested wrapped query results, provided the last
        /// <see cref="RoutingQueryResultViewModel"/> wraps at least one routable subject.
        /// </summary>
        /// <param name="options">
        /// The picking options.
        /// </param>
        /// <returns>
        /// Zero or more <see cref="RoutingQueryResult"/> instances.
        /// </returns>
        public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options)
        {
            // The sequence is copied to an array once, so it is enumerated only once and the last
            // item can be indexed.
            var arrayOfRoutingQueryResults = queryResultViewModels.ToArray();

            if (arrayOfRoutingQueryResults.Length == 0)
            {
                // The collection is empty, so we can't pick any wrapped query results.
                return Enumerable.Empty<RoutingQueryResult>();
            }

            var lastRoutingQueryResult =
                arrayOfRoutingQueryResults[arrayOfRoutingQueryResults.Length - 1];

            // If the last view model wraps no routable subject, nothing is picked from any of the
            // view models.
            if (lastRoutingQueryResult
                .WrappedQueryResults
                .FirstOrDefault(result => result.SubjectIsRoutable) == null)
            {
                return Enumerable.Empty<RoutingQueryResult>();
            }

            // The routable check looks only at the last item, but every item's most nested results
            // are returned.
            return arrayOfRoutingQueryResults.MostNestedWrappedQueryResults();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Nothing to release; kept as an override point for subclasses.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
        }
    }
}
