/*
 * Picks routing query results from the selection of one subject routing view model, as a lazy
 * sequence. It narrows the selection to its last innermost result, routable if asked, and may step
 * into that result's nested entries. It then yields either that one result or an exhaustive range
 * starting from it.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.Routing.ViewModels.ResultPicking
{
    public class SingleSubjectResultPicker : IPicksQueryResults
    {
        public SingleSubjectResultPicker(SubjectRoutingViewModel subjectRoutingViewModel)
        {
            PriroraAssert.Assert(subjectRoutingViewModel != null, "subjectRoutingViewModel is null.");

            _subjectRoutingViewModel = subjectRoutingViewModel;
        }

        /// <summary>
        /// Runs only when enumerated, so the selection is read at that time, not when PickResults
        /// is called.
        /// </summary>
        public IEnumerable<RoutingQueryResult> PickResults(PickResultsOptions options)
        {
            var results = _subjectRoutingViewModel.SelectedResults;

            var innerViewModels = results.ToArray();
            var wrappedResults = innerViewModels.GetMostNestedQueryResults().ToArray();

            var lastResult = (options.Routable) ? wrappedResults.GetLastIfRoutableToSubject() : wrappedResults.LastOrDefault();

            if (lastResult == null)
            {
                yield break;
            }
            
            // In single-route mode, an IO address with nested results is swapped for its first
            // nested entry, routable to the subject when options.Routable is set.
            if (options.SingleRouteOnly && lastResult.GetAddress() is var address && address.IsIO && lastResult.HasAnyNested)
            {
                lastResult = (options.Routable) ? lastResult.Nested.GetFirstIfRoutableToSubject() : lastResult.Nested.FirstOrDefault();
            }

            if (options.Exhaustive == false)
            {
                yield return lastResult;
                yield break;
            }
            
            if (innerViewModels.Length == 0) { yield break; }

            var viewModelsMainQueryResults = innerViewModels.AllWrappedQueryResults();
            
            foreach (var result in viewModelsMainQueryResults.PickExhaustiveRangeStartingFrom(lastResult))
            {
                yield return result;
            }

        }

        private SubjectRoutingViewModel _subjectRoutingViewModel;
        
        
    }
}
