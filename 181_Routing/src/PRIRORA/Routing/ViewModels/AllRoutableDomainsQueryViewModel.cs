/*
 * Keeps one flat set of every routing query result across all subjects, alongside the base view
 * model's own handling. BuildResults replaces the set, RefreshInResults adds to it and
 * RemoveFromResults takes from it, each after calling the base method. All access goes through one
 * lock, and readers get a snapshot array.
 */
namespace PRIRORA.Routing.ViewModels 
{
    using System.Collections.Generic;
    using System.Linq;
    using Remote;
    using Remote.Querying;
    using PRIRORA.NetworkTypes.Routing;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;

    public class AllRoutableDomainsQueryViewModel : RoutableDomainsQueryViewModel
    {
        /// <summary>
        /// Lock instance for the <see cref="AllRoutableDomains"/>
        /// collection.
        /// </summary>
        private readonly object allRoutableDomainsLock = new object();

        /// <summary>
        /// Created by BuildResults, which must therefore run before the property is read or items
        /// are refreshed or removed. A result reported under two subjects is held once, by its
        /// equality.
        /// </summary>
        private HashSet<RoutingQueryResult> allRoutableDomains; 

        public AllRoutableDomainsQueryViewModel(RoutableQueryRefresher refreshHandler, IServiceClientContextProvider contextProvider) : base(refreshHandler, contextProvider)
        {
        }
        public IEnumerable<RoutingQueryResult> AllRoutableDomains {
            get {
                lock (allRoutableDomainsLock)
                {
                    // Return a collection copy to be thread-safe.
                    return allRoutableDomains.ToArray();
                }
            }
        }

        protected override void BuildResults(SubjectCollection subjects, SubjectAndQueryResults[] subjectAndQueryResults)
        {
            base.BuildResults(subjects, subjectAndQueryResults);

            // Swapping in a new set under the lock means a reader sees the whole old set or the
            // whole new one.
            lock (allRoutableDomainsLock)
            {
                // 2 steps to transform results:
                // 1. Flatten out wrapped results.
                // 2. Check for null.
                allRoutableDomains = new HashSet<RoutingQueryResult>(subjectAndQueryResults.SelectMany(result => result.QueryResults).CheckForNull(true));
            }
        }

        protected override void RefreshInResults(SubjectAndQueryResults[] queryResultsToRefresh) {
            base.RefreshInResults(queryResultsToRefresh);

            foreach (var subjectAndQueryResult in queryResultsToRefresh)
            {
                foreach (var queryResult in subjectAndQueryResult.QueryResults)
                {
                    // The lock is taken per result, so a reader can see a refresh partly applied.
                    lock (allRoutableDomainsLock)
                    {
                        if (!allRoutableDomains.Contains(queryResult))
                        {
                            allRoutableDomains.Add(queryResult);
                        }
                    }
                }
            }
        }

        protected override void RemoveFromResults(SubjectAndQueryResults[] queryResultsToRemove) {
            base.RemoveFromResults(queryResultsToRemove);

            foreach (var subjectAndQueryResult in queryResultsToRemove)
            {
                foreach (var queryResult in subjectAndQueryResult.QueryResults)
                {
                    lock (allRoutableDomainsLock)
                    {
                        // The set keeps no per-subject count, so a result still listed under
                        // another subject is dropped too.
                        if (allRoutableDomains.Contains(queryResult))
                        {
                            allRoutableDomains.Remove(queryResult);
                        }
                    }
                }
            }
        }
    }
}
