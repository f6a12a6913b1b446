using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.UtilsLib;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote;

using static PRIRORA.Routing.ViewModels.RoutingQueryResultViewModelExtensions;

namespace PRIRORA.Routing.ViewModels.MelleNor
{
    public class XyRoutableQueryRefresher : RoutableQueryRefresher
    {
        #region Class Variables
        /// <summary>
        /// Holds the subject indexes still to be handled; each parallel worker takes one.
        /// </summary>
        private ConcurrentQueue<int> outputCollection = new ConcurrentQueue<int>();
        #endregion

        #region Class Methods
        public XyRoutableQueryRefresher()
        {
        }

        /// <summary>
        /// Gives -1 once the queue is empty.
        /// </summary>
        private int PublishLine()
        {
            if (outputCollection.TryDequeue(out int result))
            {
                return result;
            }

            return -1;
        }

        /// <summary>
        /// This function needs to not go thru the Application Dispatcher b/c it does rely
        /// on some parallel processing. 
        /// </summary>
        public override void HandleRefresh(SubjectAndQueryResults[] subjectAndQueryResults, List<List<RoutingQueryResultViewModel>> unfilteredResults, List<List<RoutingQueryResultViewModel>> filteredResults)
        {
            if (!ValidateArguments(subjectAndQueryResults, unfilteredResults, filteredResults))
            {
                // routing infrastructure failure
                return;
            }

            // Refilled on each refresh with 0..Length-1 so every subject index is taken exactly
            // once, whatever order PLINQ uses.
            outputCollection = new ConcurrentQueue<int>(Enumerable.Range(0, subjectAndQueryResults.Length));
            // The lambda's own element is ignored; the index taken from the queue picks the
            // subject and its result lists, so each list is touched by one worker only.
            subjectAndQueryResults.AsParallel().ForAll(subjectAndQueryResult =>
            {
                int queueIndex = PublishLine();
                if (queueIndex == -1)
                {
                    return;
                }

                //if we are investigating subjects with no results, then we shouldn't attempt to add any. 
                if (subjectAndQueryResults[queueIndex].QueryResults == null)
                {
                    return;
                }

                s_trace.TraceEvent(TraceEventType.Start, 0, "RefreshInResults({0})", subjectAndQueryResults[queueIndex].QueryResults.AsString());

                //this is possible if we are dealing with something like layoutmanagers, whichhave no nested collections
                if (subjectAndQueryResults[queueIndex].QueryResults.Length < 1)
                {
                    return;
                }

                //go through each of the new incoming results and add them to the tree
                foreach (RoutingQueryResult incomingResult in subjectAndQueryResults[queueIndex].QueryResults)
                {
                    RoutingQueryResultViewModel destinationForResults = unfilteredResults[queueIndex].ShallowRefreshOrAddDomain(incomingResult);

                    // Hidden results stay in the unfiltered list but are kept out of the filtered
                    // one.
                    if (destinationForResults == null || destinationForResults.IsHidden == true)
                    {
                        continue;
                    }

                    filteredResults[queueIndex].Add(destinationForResults);
                }

                //the object model is not managed at arrangements, so we need to update the 
                // names of the io's that are children 
                unfilteredResults[queueIndex].RebuildServer();

            });
        }
        #endregion
    }
}
