/*
 * Picks query results from a sequence of result view models. It returns nothing unless the last
 * view model wraps at least one routable result; otherwise it returns what
 * MostNestedWrappedQueryResults yields for the whole array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using PRIRORA.UtilsLib.Composition;


namespace Routing.ViewModels
{

    class QueueServiceBuilderType : EphemeralObject, IPicksQueryResults
    {
        private readonly IEnumerable<RoutingQueryResultViewModel> mResultViewModels;
        private static Func<RoutingQueryResult, bool> cCondition;


        #region Ctors

        public QueueServiceBuilderType(IEnumerable<RoutingQueryResultViewModel> resultViewModels)
        {
            mResultViewModels = resultViewModels;
        }

        #endregion

        public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options)
        {
            // The sequence is copied to an array so it is enumerated once and can be indexed; the
            // options argument is not consulted.
            var resultViewModels = mResultViewModels.ToArray();

            if (resultViewModels.Length == 0)
            {
                return Enumerable.Empty<RoutingQueryResult>();
            }

            // The last view model is treated as the deepest level; an empty array has already
            // returned, so this index is always in range.
            var deepestParent = resultViewModels[resultViewModels.Length - 1].WrappedQueryResults;
            var mostRecentRoutableResult = deepestParent.FirstOrDefault(cCondition ?? (cCondition = r => r.SubjectIsRoutable));

            if (mostRecentRoutableResult == null)
            {
                return Enumerable.Empty<RoutingQueryResult>();
            }

            var mostNested = resultViewModels.MostNestedWrappedQueryResults();
            return mostNested;
        }

    }
}
