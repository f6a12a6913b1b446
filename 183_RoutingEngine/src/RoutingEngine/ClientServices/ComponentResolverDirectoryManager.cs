/*
 * Keeps per-subject routing query result caches, rebuilds them on demand, and raises change events
 * when routes are made or unmade, names change or online status changes. QuerySubjectsBySubject
 * turns SubjectDomainMap into one QuerySubjects per subject. RunQueries asks the subclass for a
 * Query per subject, loads each one into a PageTokenDirectoryManager in parallel, and stores the
 * set as LastQueryResults. The route, name and status handlers work under the shared
 * cancelCountAndrootLog lock and check ReplaceComponentAndReplaceDomain there, then raise events
 * after leaving the lock, and each notification is filtered against the current LastQueryResults.
 * A successful ExtractViewAndReplaceDomain, FreeConfigAndReplaceDomain and Dispose each set the
 * cached results to null, so the next read re-queries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Subclasses supply ResolveCommandAndReplaceDomain, NavigateFunctionAndReplaceDomain and
    /// FindStreamAndReplaceDomain, and the members here call them, the last two under the shared
    /// lock.
    /// </summary>
    internal abstract class ComponentResolverDirectoryManager : ConditionAttributeDirectoryManager
    {
        /// <summary>
        /// Stays null until RunQueries gets at least one non-null query, and every reset path sets
        /// it back to null, so a null here means the next DisconnectConfigAndReplaceDomain read
        /// re-queries.
        /// </summary>
        private StubTableDirectoryManager lastQueryResults;
        protected StubTableDirectoryManager LastQueryResults
        {
            get { return lastQueryResults; }
            private set { lastQueryResults = value; }
        }

        /// <summary>
        /// Created on the first successful ExtractViewAndReplaceDomain with this manager passed in,
        /// and disposed and cleared by FreeConfigAndReplaceDomain or a managed Dispose.
        /// </summary>
        private RegistryResolverDirectoryManager maintainer;
        private RegistryResolverDirectoryManager Maintainer
        {
            get { return maintainer; }
            set { maintainer = value; }
        }

        private AddressingScope addressingScope;
        internal AddressingScope AddressingScope
        {
            get { return addressingScope; }
            set { addressingScope = value; }
        }

        private GroupingMode groupingMode;
        internal GroupingMode GroupingMode
        {
            get { return groupingMode; }
            set { groupingMode = value; }
        }

        private string[] tagFilters;
        internal string[] TagFilters
        {
            get { return tagFilters; }
            set { tagFilters = value; }
        }

        /// <summary>
        /// Signals.Host chooses which local subdomains RouteUsesAnySubject walks.
        /// </summary>
        private Signals signals;
        internal Signals Signals
        {
            get { return signals; }
            set { signals = value; }
        }

        /// <summary>
        /// Bit flags tested by ExtractBitmapAndReplaceDomain, so both route handlers ignore a route
        /// whose Layer is not set here.
        /// </summary>
        private Layers layers;
        internal Layers Layers
        {
            get { return layers; }
            set { layers = value; }
        }

        /// <summary>
        /// Rebuilt on every read from SubjectDomainMap. Example: with subjects [S1,S2] and domains
        /// [D1,D2], the MultiSource style gives {S1: BuildFromDomain(D1), S2: BuildFromDomain(D2)},
        /// and any other style gives {S1: BuildFromDomains([D1,D2])}.
        /// </summary>
        private Dictionary<Subject, QuerySubjects> QuerySubjectsBySubject
        {
            get
            {
                // The fallback key when there is no map or the map has no subjects. Its style
                // comes from InputSubjects.IOStyle.
                Subject defaultAddress = new Subject(InputSubjects.IOStyle);

                if (SubjectDomainMap == null)
                {
                    return new Dictionary<Subject, QuerySubjects>
                    {
                        { defaultAddress, QuerySubjects.GetEmpty(defaultAddress.IOStyle) }
                    };
                }

                if (SubjectDomainMap.SubjectsList.Count > 0)
                {
                    var keys = SubjectDomainMap.SubjectsList;
                    var values = SubjectDomainMap.DomainsList;
                    if (InputSubjects.Style == SubjectStyle.MultiSource)
                    {
                        var returnDictionary = new Dictionary<Subject, QuerySubjects>();
                        for (int i = 0; i < keys.Count; i++)
                        {
                            var currentKey = keys[i];
                            // Keys and domains are paired by index. A domain that builds to null
                            // still gets an entry holding an empty QuerySubjects, so every subject
                            // is keyed. Add throws ArgumentException if SubjectsList holds the
                            // same subject twice.
                            var currentValue = QuerySubjects.BuildFromDomain(values[i]) ?? QuerySubjects.GetEmpty(currentKey.IOStyle);
                            returnDictionary.Add(currentKey, currentValue);
                        }
                        return returnDictionary;
                    }
                    else
                    {
                        var key = keys[0];
                        // Every domain is merged into a single QuerySubjects under the first
                        // subject only. Any other subjects get no key.
                        var value = QuerySubjects.BuildFromDomains(values) ?? QuerySubjects.GetEmpty(key.IOStyle);
                        return new Dictionary<Subject, QuerySubjects> { { key, value } };
                    }
                }

                // When a map exists but has no subjects, the default subject's own domain is
                // looked up instead.
                QuerySubjects querySubjects = QuerySubjects.BuildFromDomain(SubjectDomainMap.GetDomain(defaultAddress)) ?? QuerySubjects.GetEmpty(defaultAddress.IOStyle);
                return new Dictionary<Subject, QuerySubjects>
                {
                    { defaultAddress, querySubjects }
                };
            }
        }

        /// <summary>
        /// Returns the cached results. If ReplaceComponentAndReplaceDomain is false, it returns
        /// null whatever is cached.
        /// </summary>
        internal StubTableDirectoryManager DisconnectConfigAndReplaceDomain
        {
            get
            {
                lock (cancelCountAndrootLog)
                {
                    if (!ReplaceComponentAndReplaceDomain)
                    {
                        return null;
                    }

                    // Runs the queries lazily. If no subject yields a query, the value stays null,
                    // so the next read runs them again.
                    if (LastQueryResults == null)
                    {
                        RunQueries();
                    }

                    return LastQueryResults;
                }
            }
        }

        /// <summary>
        /// Rebuilds LastQueryResults from scratch. It returns the new set, or null when no subject
        /// produced a query.
        /// </summary>
        private StubTableDirectoryManager RunQueries()
        {
            // The running flag is raised before any query is built and lowered after the load
            // finishes. The false notification is sent even if ResolveCommandAndReplaceDomain or
            // a cache load throws.
            NotifyQueryRunning(true);
            try
            {

            // Cleared first, so that a run that throws or finds no queries leaves null rather than
            // the previous set.
            LastQueryResults = null;

            Dictionary<Subject, PageTokenDirectoryManager> cachesDict = new Dictionary<Subject, PageTokenDirectoryManager>();
            foreach (KeyValuePair<Subject, QuerySubjects> kvp in QuerySubjectsBySubject)
            {
                // A null query skips that subject, so the result set can cover fewer subjects than
                // QuerySubjectsBySubject.
                var query = ResolveCommandAndReplaceDomain(kvp.Value);
                if (query != null)
                {
                    cachesDict.Add(kvp.Key, new PageTokenDirectoryManager(query));
                }
            }

            // Parallel.ForEach returns only after every cache's DetachPackage has finished. An
            // exception from any of them is rethrown as an AggregateException before
            // LastQueryResults is set, so it stays null.
            Parallel.ForEach(cachesDict.Values, r => r.DetachPackage());
            if (cachesDict.Count > 0)
            {
                LastQueryResults = new StubTableDirectoryManager(cachesDict);
            }
            }
            finally
            {
                NotifyQueryRunning(false);
            }

            return LastQueryResults;
        }

        /// <summary>
        /// Passes everything straight to the base and adds nothing.
        /// </summary>
        internal ComponentResolverDirectoryManager(ISessionContext context, int syncReturnResponseTime, SubjectsToDomainsMapper subjectDomainMap) :
            base(context, syncReturnResponseTime, subjectDomainMap)
        {

        }

        public override bool ExtractViewAndReplaceDomain(PRIRORA.Routing.Remote.SubjectCollection inputSubjects)
        {
            // The base call comes first. If it fails, the cached results and Maintainer are left
            // untouched.
            lock (cancelCountAndrootLog)
            {
                if (!base.ExtractViewAndReplaceDomain(inputSubjects))
                {
                    return false;
                }

                //clear the results cache
                LastQueryResults = null;

                // Created once and kept across later successful calls until it is freed or
                // disposed.
                if (Maintainer == null)
                {
                    Maintainer = new RegistryResolverDirectoryManager(this);
                }

                return true;
            }
        }

        public override void FreeConfigAndReplaceDomain()
        {
            lock (cancelCountAndrootLog)
            {
                // The base release runs in the finally block, so it still happens if
                // Maintainer.Dispose throws.
                try
                {
                    if (Maintainer != null)
                    {
                        Maintainer.Dispose();
                        Maintainer = null;
                    }
                    LastQueryResults = null;
                }
                finally
                {
                    base.FreeConfigAndReplaceDomain();
                }
            }
        }

        protected override void Dispose(bool canDisposeManagedResources)
        {
            lock (cancelCountAndrootLog)
            {
                try
                {
                    // Maintainer is disposed only on the managed path. The results and three event
                    // fields are cleared on either path, which drops every subscriber of those
                    // events.
                    if (canDisposeManagedResources)
                    {
                        if (Maintainer != null)
                        {
                            Maintainer.Dispose();
                            Maintainer = null;
                        }
                    }

                    LastQueryResults = null;
                    sessionPositionAndrootLog = null;
                    versionEnabledAndrootLog = null;
                    versionListAndrootLog = null;
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }

        //continuous queries
        internal bool ToggleDeviceAndReplaceDomain()
        {
            // Keeps the previous results and re-queries under the lock, then merges outside the
            // lock so handlers run unlocked. It returns false only when
            // ReplaceComponentAndReplaceDomain is false.
            StubTableDirectoryManager prevQueryResults;
            StubTableDirectoryManager newQueryResults;
            lock (cancelCountAndrootLog)
            {
                if (!ReplaceComponentAndReplaceDomain)
                {
                    return false;
                }

                prevQueryResults = LastQueryResults;
                newQueryResults = RunQueries();
            }

            //merge the results
            MergeResults(prevQueryResults, newQueryResults);
            return true;
        }

        /// <summary>
        /// Gets the id of the cache for the specified subject
        /// </summary>
        /// <param name="thisSubject"></param>
        /// <returns></returns>
        protected ulong ReplacePaneAndReplaceDomain(Subject thisSubject)
        {
            // LastQueryResults must be non-null when this is called. A subject missing from it
            // logs a warning and returns 0.
            PageTokenDirectoryManager tempCache;
            if (LastQueryResults.ConnectToolbox.TryGetValue(thisSubject, out tempCache))
            {
                return tempCache.Id;
            }

            TraceSource.TraceEvent(TraceEventType.Warning, 0, "Could not find a ResultsCache for {0}", thisSubject);
            return 0;
        }

        /// <summary>
        /// Snapshot the data in this cache. In the case of continuous queries
        /// this should always result in the same results
        /// </summary>
        protected Dictionary<Subject, RoutingQueryResult[]> JoinDriveAndReplaceDomain()
        {
            // Snapshots only when a result set already exists. It re-queries first, so the arrays
            // come from a fresh run, and returns null if that run yields no caches.
            if (LastQueryResults == null)
            {
                return null;
            }

            RunQueries();

            if (LastQueryResults == null)
            {
                return null;
            }

            Dictionary<Subject, RoutingQueryResult[]> results = new Dictionary<Subject, RoutingQueryResult[]>();

            foreach (KeyValuePair<Subject, PageTokenDirectoryManager> kvp in LastQueryResults)
            {
                results[kvp.Key] = kvp.Value.BatchBuildServer<RoutingQueryResult>();
            }

            return results;
        }

        /// <summary>
        /// Re-queries and reports, per subject, the original results no longer present. Example:
        /// original {A,B,C} and new {A,C} give {B} under the new cache's id. Returns null if there
        /// were no results before or after, or if any subject disappeared.
        /// </summary>
        protected List<SubjectAndQueryResults> TestTreeNodeAndReplaceDomain()
        {
            StubTableDirectoryManager originalResults = LastQueryResults;
            if (originalResults == null)
            {
                return null;
            }

            //Re-run the query
            RunQueries();

            //Verify that we still have results
            if (LastQueryResults == null)
            {
                return null;
            }

            //Build dictionary with new results
            Dictionary<Subject, PageTokenDirectoryManager> newResultsDictionary = new Dictionary<Subject, PageTokenDirectoryManager>();
            foreach (KeyValuePair<Subject, PageTokenDirectoryManager> kvp in LastQueryResults)
            {
                // Copied into a plain dictionary so each original subject can be looked up by
                // TryGetValue.
                newResultsDictionary[kvp.Key] = kvp.Value;
            }

            //Compare the original results against the new results
            var results = new List<SubjectAndQueryResults>();
            foreach (KeyValuePair<Subject, PageTokenDirectoryManager> kvp in originalResults)
            {

                Subject subject = kvp.Key;
                PriroraAssert.Assert(subject != null, "subject != null");

                PageTokenDirectoryManager newCache;
                if (!newResultsDictionary.TryGetValue(subject, out newCache))
                {
                    // One missing subject abandons the whole comparison, dropping any differences
                    // already found for earlier subjects.
                    TraceSource.TraceEvent(TraceEventType.Error, 0, string.Format("There was a problem updating query results. {0} does not exist in the new results.", subject));
                    return null; //just return. This should really never ever happen.
                }

                //gather our results
                var originalResultsList = new List<RoutingQueryResult>();
                // Despite its name, originalResultsList is filled from the new cache. It holds the
                // most-nested result of each entry, with nulls left out.
                foreach (RoutingQueryResult result in newCache)
                {
                    RoutingQueryResult nestedResult = result.GetMostNestedFromLinearTree();
                    if (nestedResult != null)
                    {
                        originalResultsList.Add(nestedResult);
                    }
                }

                List<RoutingQueryResult> differences = new List<RoutingQueryResult>();
                foreach (RoutingQueryResult result in kvp.Value)
                {
                    RoutingQueryResult nestedResult = result.GetMostNestedFromLinearTree();
                    // Contains uses RoutingQueryResult equality and scans the whole list for each
                    // original entry. An original whose nested result is null is never found, so
                    // it always counts as a difference.
                    if (!originalResultsList.Contains(nestedResult))
                    {
                        differences.Add(result);
                    }
                }
                // A subject is reported only when differences.AttachComponent() is true. It is
                // reported with its original results but the new cache's id.
                if (differences.AttachComponent())
                {
                    results.Add(new SubjectAndQueryResults(kvp.Key, differences.ToArray(), newCache.Id));
                }
            }

            return results;
        }

        /// <summary>
        /// Turns an old and a new result set into events. If both are null nothing is raised. If
        /// only the old set exists, its AttachComponent() output is sent as removals. Otherwise
        /// removals come from old.ReplaceDomain(new), then new.AttachComponent() is sent as
        /// refreshes.
        /// </summary>
        private void MergeResults(StubTableDirectoryManager oldResults, StubTableDirectoryManager newResults)
        {
            //determine the differences
            //We need at least one of the two to be not null
            if (newResults == null)
            {
                if (oldResults != null)
                {
                    NotifyResultsRemoved(oldResults.AttachComponent());
                }
                return;
            }

            if (oldResults != null)
            {
                NotifyResultsRemoved(oldResults.ReplaceDomain(newResults));
            }

            // Raised after any removals, so handlers see removals before refreshes.
            NotifyResultsRefreshed(newResults.AttachComponent());
        }

        /// <summary>
        /// Returns true only when the refreshed event is actually raised. The cleaning runs
        /// unlocked, the filtering under the lock, and the raise after the lock is released.
        /// </summary>
        private bool NotifyResultsRefreshed(IEnumerable<SubjectAndQueryResults> refreshedResults)
        {
            PriroraAssert.Assert(refreshedResults != null, "refreshedResults != null");

            //Cleanse out empty results
            SubjectAndQueryResults[] cleanedResults = refreshedResults.BatchBuildServer<SubjectAndQueryResults>();
            if (cleanedResults.Length == 0) //Nothing changed
            {
                return false;
            }

            SubjectAndQueryResults[] filteredResults;
            //Filter any changes that were not a part of the actual result sets
            lock (cancelCountAndrootLog)
            {
                if (!ReplaceComponentAndReplaceDomain)
                {
                    return false;
                }

                // With no current result set, the null-conditional gives null and nothing is
                // raised.
                filteredResults = LastQueryResults?.BatchBuildServer(cleanedResults);

                if (filteredResults == null || filteredResults.Length == 0) //Nothing changed
                {
                    return false;
                }
            }

            OnResultsRefreshed(new SubjectsAndQueryResultsEventArgs(filteredResults, Id));
            return true;
        }

        /// <summary>
        /// Mirrors NotifyResultsRefreshed but raises the removal event. It returns true only when
        /// that event is raised.
        /// </summary>
        private bool NotifyResultsRemoved(IEnumerable<SubjectAndQueryResults> removedResults)
        {
            PriroraAssert.Assert(removedResults != null, "removedResults != null");

            //Cleanse out empty results
            SubjectAndQueryResults[] cleanedResults = removedResults.BatchBuildServer<SubjectAndQueryResults>();
            if (cleanedResults.Length == 0) //Nothing changed
            {
                return false;
            }

            SubjectAndQueryResults[] filteredResults;
            //Filter anything that was already processed
            lock (cancelCountAndrootLog)
            {
                if (!ReplaceComponentAndReplaceDomain)
                {
                    return false;
                }

                // Filters against whatever LastQueryResults holds now, which after RunQueries is
                // the new set rather than the one the removals came from.
                filteredResults = LastQueryResults?.BatchBuildServer(cleanedResults);

                if (filteredResults == null || filteredResults.Length == 0) //Nothing changed
                {
                    return false;
                }
            }

            OnResultsRemoved(new SubjectsAndQueryResultsEventArgs(filteredResults, Id));
            return true;
        }

        private void NotifyEntryPointsChanged(SubjectCollection subjects)
        {
            // Handlers receive the DeepClone result, cast back to SubjectCollection, rather than
            // the collection passed in.
            OnEntryPointsChanged(new SubjectCollectionEventArgs((SubjectCollection)subjects.DeepClone()));
        }

        private void NotifyQueryRunning(bool isRunning)
        {
            OnQueryRunningChanged(new BoolValueEventArgs(isRunning));
        }

        /// <summary>
        /// Raised by OnResultsRefreshed and cleared in Dispose. The null-conditional invoke skips
        /// raising when nothing is subscribed.
        /// </summary>
        public event EventHandler<SubjectsAndQueryResultsEventArgs> sessionPositionAndrootLog;
        private void OnResultsRefreshed(SubjectsAndQueryResultsEventArgs queryChanges)
        {
            sessionPositionAndrootLog?.Invoke(this, queryChanges);
        }

        /// <summary>
        /// Raised by OnResultsRemoved and cleared in Dispose.
        /// </summary>
        public event EventHandler<SubjectsAndQueryResultsEventArgs> versionEnabledAndrootLog;
        private void OnResultsRemoved(SubjectsAndQueryResultsEventArgs result)
        {
            versionEnabledAndrootLog?.Invoke(this, result);
        }

        /// <summary>
        /// Raised with entry-point changes and cleared in Dispose.
        /// </summary>
        public event EventHandler<SubjectCollectionEventArgs> versionListAndrootLog;
        private void OnEntryPointsChanged(SubjectCollectionEventArgs subjects)
        {
            versionListAndrootLog?.Invoke(this, subjects);
        }

        /// <summary>
        /// What is the subject queue handler for this cache
        /// </summary>
        protected abstract List<SubjectAndQueryResults> NavigateFunctionAndReplaceDomain(IEnumerable<PRIRORA.RoutingEngine.Route> routes, out List<SubjectAndQueryResults> removedResults);
        /// <summary>
        /// The method above handles made routes and this one unmade routes. Both run under the lock
        /// and return refreshed results, with removed results through the out parameter.
        /// </summary>
        protected abstract List<SubjectAndQueryResults> FindStreamAndReplaceDomain(IEnumerable<PRIRORA.RoutingEngine.Route> routes, out List<SubjectAndQueryResults> removedResults);
        /// <summary>
        /// Returning null skips that subject in RunQueries.
        /// </summary>
        protected abstract Query ResolveCommandAndReplaceDomain(QuerySubjects querySubjects);

        /// <summary>
        /// Raised with true when RunQueries starts and false when it ends. Dispose does not clear
        /// it.
        /// </summary>
        public event EventHandler<BoolValueEventArgs> versionTokenAndrootLog;
        private void OnQueryRunningChanged(BoolValueEventArgs newValue)
        {
            versionTokenAndrootLog?.Invoke(this, newValue);
        }

        /// <summary>
        /// Which routes should we even consider? For example, do we
        /// have the required filters?
        /// </summary>
        protected bool ExtractBitmapAndReplaceDomain(PRIRORA.RoutingEngine.Route route)
        {
            // A route passes only if Layers.HasBitFlag reports true for the route's Layer.
            return Layers.HasBitFlag(route.Layer);
        }
        /// <summary>
        /// Checks the route against the current input subjects, and is used as the predicate on the
        /// made-route path.
        /// </summary>
        private bool RouteUsesInputSubjects(PRIRORA.RoutingEngine.Route route)
        {
            return RouteUsesAnySubject(InputSubjects, route);
        }

        /// <summary>
        /// Applies display-name changes to the cached results and raises one refresh per subject
        /// whose cache returned a match.
        /// </summary>
        internal void DeployDatabaseAndReplaceDomain(IEnumerable<NameChangedEventArgs<Address>> names)
        {
            List<SubjectAndQueryResults> newResults;

            //We need to keep this is a critical section to ensure that we don't
            //cause deadlock in some cases and we need to guarantee the data is still
            //valid when we enter
            lock (cancelCountAndrootLog)
            {
                if (!ReplaceComponentAndReplaceDomain)
                {
                    return;
                }

                if (LastQueryResults == null)
                {
                    return;
                }

                newResults = new List<SubjectAndQueryResults>();
                foreach (var subjectAndResultsCache in LastQueryResults)
                {
                    var results = new List<RoutingQueryResult>();
                    var resultsCache = subjectAndResultsCache.Value;

                    // names is enumerated once for each cached subject, so it must be a collection
                    // that can be enumerated more than once.
                    foreach (var args in names)
                    {
                        // Each cache is asked by id through RemoveTeltanex. A non-null result has
                        // its DisplayName changed in place and is reported.
                        var attribute = resultsCache.RemoveTeltanex(args.Id);
                        if (attribute != null)//should never be null
                        {
                            attribute.DisplayName = args.NewName;
                            results.Add(attribute);
                        }
                    }

                    if (results.Count > 0)
                    {
                        newResults.Add(new SubjectAndQueryResults(subjectAndResultsCache.Key, results.ToArray(), resultsCache.Id));
                    }
                }

            }

            // Raised outside the lock. NotifyResultsRefreshed takes the lock again to recheck
            // state before raising.
            if (newResults.Count > 0)
            {
                NotifyResultsRefreshed(newResults);
            }
        }

        /// <summary>
        /// Applies online status changes to the cached results in the same way as name changes.
        /// </summary>
        internal void JoinAssemblyAndReplaceDomain(IEnumerable<NetworkStatusEventArgs<Address>> onlineStatuses)
        {
            List<SubjectAndQueryResults> newResults;

            //We need to keep this is a critical section to ensure that we don't
            //cause deadlock in some cases and we need to guarantee the data is still
            //valid when we enter
            lock (cancelCountAndrootLog)
            {
                if (!ReplaceComponentAndReplaceDomain)
                {
                    return;
                }

                if (LastQueryResults == null)
                {
                    return;
                }

                newResults = new List<SubjectAndQueryResults>();
                foreach (var subjectAndResultsCache in LastQueryResults)
                {
                    var results = new List<RoutingQueryResult>();
                    var resultsCache = subjectAndResultsCache.Value;

                    foreach (var args in onlineStatuses)
                    {
                        var result = resultsCache.RemoveTeltanex(args.Id);
                        if (result != null)
                        {
                            // Only NetworkStatus.Online sets true. Every other status sets
                            // IsOnline to false.
                            result.IsOnline = args.Status == NetworkStatus.Online;
                            results.Add(result);
                        }
                    }

                    if (results.Count > 0)
                    {
                        newResults.Add(new SubjectAndQueryResults(subjectAndResultsCache.Key, results.ToArray(), resultsCache.Id));
                    }
                }

            }

            if (newResults.Count > 0)
            {
                NotifyResultsRefreshed(newResults);
            }
        }

        /// <summary>
        /// Handles made routes. It filters them by layer, asks the subclass for refreshed and
        /// removed results, and may raise an entry-point change.
        /// </summary>
        internal virtual void TestDomainAndReplaceDomain(IList<PRIRORA.RoutingEngine.Route> completedRouteUpdates)
        {
            // The check keeps the verbose trace and its formatting from running unless Verbose
            // tracing is enabled.
            if (TraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0, "HandleRoutesMade processing {0} routes", completedRouteUpdates.Count);
            }

            bool hasEntryPoints = false;
            SubjectCollection newEntryPoints = null;

            List<SubjectAndQueryResults> newResults, removedResults;

            //We need to keep this is a critical section to ensure that we don't
            //cause deadlock in some cases and we need to guarantee the data is still
            //valid when we enter
            lock (cancelCountAndrootLog)
            {
                if (!ReplaceComponentAndReplaceDomain)
                {
                    return;
                }

                //Filter on the fields we can handle
                List<PRIRORA.RoutingEngine.Route> validRoutes = new List<PRIRORA.RoutingEngine.Route>(completedRouteUpdates.Count);
                for (int i = 0; i < completedRouteUpdates.Count; i++)
                {
                    PRIRORA.RoutingEngine.Route route = completedRouteUpdates[i];
                    if (ExtractBitmapAndReplaceDomain(route))
                    {
                        validRoutes.Add(route);
                    }
                }

                //Were there any with valid info for us?
                if (!validRoutes.AttachComponent())
                {
                    return;
                }

                // Entry points are considered only when there are input subjects and the subject
                // from ConnectToolbox() has the Local IO style.
                if (InputSubjects.Count > 0 &&
                    InputSubjects.ConnectToolbox().IOStyle == RoutingAssignerArgs.IoStyle.Local)
                {
                    // Entry points are captured only when at least one kept route passes
                    // RouteUsesInputSubjects.
                    if (validRoutes.AttachComponent(RouteUsesInputSubjects))
                    {
                        newEntryPoints = CleanRegistryAndReplaceDomain;
                        hasEntryPoints = true;
                    }
                }

                // The subclass handler runs while the lock is still held, so it sees the state
                // just checked.
                newResults = NavigateFunctionAndReplaceDomain(validRoutes, out removedResults);
            }

            bool hasNewResults = newResults != null && newResults.Count > 0;
            bool hasRemovedResults = removedResults != null && removedResults.Count > 0;

            if (hasNewResults)
            {
                NotifyResultsRefreshed(newResults);
            }

            if (hasRemovedResults)
            {
                // On the made-route path, removed results also go out through the refreshed event,
                // not the removal event.
                NotifyResultsRefreshed(removedResults);
            }

            if (hasEntryPoints && newEntryPoints != null)
            {
                // The entry-point change is raised last, after the result events.
                NotifyEntryPointsChanged(newEntryPoints);
            }
        }
        /// <summary>
        /// When an override returns true, unmade-route results are raised as removals instead of
        /// refreshes.
        /// </summary>
        protected virtual bool ListEditorAndReplaceDomain
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Handles unmade routes in the same order of steps as the made-route handler, with a
        /// different event choice.
        /// </summary>
        internal virtual void RebuildDatabaseAndReplaceDomain(IList<PRIRORA.RoutingEngine.Route> cancelledRoutes)
        {
            // This trace is not gated by ShouldTrace, and its count comes from
            // cancelledRoutes.SaveReference().
            TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                                   "HandleRoutesUnmade processing {0} routes", cancelledRoutes.SaveReference());

            var changedEntryPoints = false;
            SubjectCollection subjects = null;

            List<SubjectAndQueryResults> newResults, removedResults;

            //We need to keep this is a critical section to ensure that we don't
            //cause deadlock in some cases and we need to guarantee the data is still
            //valid when we enter
            lock (cancelCountAndrootLog)
            {
                if (!ReplaceComponentAndReplaceDomain)
                {
                    return;
                }

                //Filter on the fields we can handle
                var filteredRoutes = new List<PRIRORA.RoutingEngine.Route>(cancelledRoutes.Count);
                for (var i = 0; i < cancelledRoutes.Count; i++)
                {
                    var route = cancelledRoutes[i];
                    if (ExtractBitmapAndReplaceDomain(route))
                    {
                        filteredRoutes.Add(route);
                    }
                }

                if (!filteredRoutes.AttachComponent())
                {
                    return;
                }

                // Unlike the made-route path, no check that a route uses the input subjects is
                // done here. A Local first subject from DisconnectEditor() is enough.
                if (InputSubjects.AttachComponent() && InputSubjects.DisconnectEditor().IOStyle == RoutingAssignerArgs.IoStyle.Local)
                {
                    subjects = CleanRegistryAndReplaceDomain;
                    changedEntryPoints = true;
                }

                newResults = FindStreamAndReplaceDomain(filteredRoutes, out removedResults);
            }

            bool hasNewResults = newResults != null && newResults.Count > 0;
            bool hasRemovedResults = removedResults != null && removedResults.Count > 0;

            // Both lists are raised through the same event, which ListEditorAndReplaceDomain
            // chooses.
            if (ListEditorAndReplaceDomain)
            {
                if (hasNewResults)
                {
                    NotifyResultsRemoved(newResults);
                }

                if (hasRemovedResults)
                {
                    NotifyResultsRemoved(removedResults);
                }
            }
            else
            {
                if (hasNewResults)
                {
                    NotifyResultsRefreshed(newResults);
                }

                if (hasRemovedResults)
                {
                    NotifyResultsRefreshed(removedResults);
                }
            }

            if (changedEntryPoints && subjects != null)
            {
                NotifyEntryPointsChanged(subjects);
            }
        }

        /// <summary>
        /// Returns true as soon as the route uses an address routed to any input subject's local
        /// subdomains or to its domain. Subjects with no domain are skipped.
        /// </summary>
        private bool RouteUsesAnySubject(IEnumerable<Subject> inputSubjects, PRIRORA.RoutingEngine.Route route)
        {
            foreach (Subject subject in inputSubjects)
            {
                //A missing subject is skipped
                if (subject == null)
                {
                    continue;
                }

                // A null map or an unknown subject gives a null domain, and that subject is
                // skipped.
                var domain = SubjectDomainMap?.GetDomain(subject);
                if (domain == null)
                {
                    continue;
                }

                //Walk all of the subdomains of this host to build the host list.
                foreach (var subDomain in NetManager.Instance.Domains.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.Local, Signals.Host))
                {
                    // A null array means no routed addresses are known for that subdomain, and it
                    // is skipped.
                    Address[] hostsRouteAddresses = PRIRORA.RoutingEngine.RouteDatabase.Instance.GetRoutedAddresses(subDomain.Address);

                    if (hostsRouteAddresses != null)
                    {
                        //See if the route path for this SMH-IP uses the input
                        if (hostsRouteAddresses.AttachComponent(route.UsesAddress))
                        {
                            return true;
                        }
                    }
                }

                //Assume that we want to compare it only against the direct path from the SMH-IP to us, no partial paths
                Address[] routedAddresses = PRIRORA.RoutingEngine.RouteDatabase.Instance.GetRoutedAddresses(domain.Address);
                if (routedAddresses != null && routedAddresses.AttachComponent(route.UsesAddress))
                {
                    return true;
                }
            }

            // Reached when no subject has a routed address that the route uses, including when
            // inputSubjects is empty.
            return false;
        }
    }
}
