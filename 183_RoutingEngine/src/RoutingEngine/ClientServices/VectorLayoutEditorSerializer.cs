using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal abstract class VectorLayoutEditorSerializer : EmulatorDictionaryEditorSerializer
    {
        private EditorScopeEditorSerializer lastQueryResults;
        private ActivatorContextEditorSerializer maintainer;
        private AddressingScope addressingScope;
        private GroupingMode groupingMode;
        private string[] tagFilters;
        private Signals signals;
        private Layers layers;

        protected abstract List<SubjectAndQueryResults> QuoteTextFileAndReplaceBuilder(IEnumerable<Route> routes, out List<SubjectAndQueryResults> addedResults);

        protected abstract List<SubjectAndQueryResults> ProcessLineAndReplaceBuilder(IEnumerable<Route> routes, out List<SubjectAndQueryResults> addedResults);

        protected abstract Query RebuildServerAndReplaceBuilder(QuerySubjects querySubjects);

        internal VectorLayoutEditorSerializer(ISessionContext sessionContext, int id, SubjectsToDomainsMapper domainMapper)
            : base(sessionContext, id, domainMapper)
        {
        }

        protected EditorScopeEditorSerializer LastQueryResults
        {
            get { return lastQueryResults; }
            private set { lastQueryResults = value; }
        }

        private ActivatorContextEditorSerializer Maintainer
        {
            get { return maintainer; }
            set { maintainer = value; }
        }

        internal AddressingScope AddressingScope
        {
            get { return addressingScope; }
            set { addressingScope = value; }
        }

        internal GroupingMode GroupingMode
        {
            get { return groupingMode; }
            set { groupingMode = value; }
        }

        internal string[] TagFilters
        {
            get { return tagFilters; }
            set { tagFilters = value; }
        }

        internal Signals Signals
        {
            get { return signals; }
            set { signals = value; }
        }

        internal Layers Layers
        {
            get { return layers; }
            set { layers = value; }
        }

        /// <summary>
        /// Gets a list of originating subjects and their associated query subjects
        /// </summary>
        private Dictionary<Subject, QuerySubjects> QuerySubjectsByOrigin
        {
            get
            {
                // A fresh subject is built on every read, so the dictionary keys here come from
                // subject equality, not from a shared instance.
                Subject unknownSourceSubject = new(InputSubjects.IOStyle);

                // With no domain map, a single empty query is keyed by the unknown-source subject
                // so that callers always get exactly one entry to iterate.
                if (SubjectDomainMap == null)
                {
                    return new Dictionary<Subject, QuerySubjects>
                        { { unknownSourceSubject, QuerySubjects.GetEmpty(unknownSourceSubject.IOStyle) } };
                }

                if (SubjectDomainMap.SubjectsList.Count > 0)
                {
                    // Get unique sub domains of the original subjects, making sure that each subject connection is not included more than
                    // once in the query subjects.
                    // Note, that in obscure cases, this will miss any subject domains in the sub domains that belong to connections that weren't
                    // originally included in the query subjects, but who's associated route banks were included in the sub domains.  For example:
                    //    port i*.1.9988 connects to A-CSP:1 with tag1
                    //    port i*.2.9988 connects to A-CSP:2 with tag2
                    //    port i*.3.9988 connects to A-CSP:3 without any tags
                    //    port i.14.9988 connects to A-CSP:14, but who's sub domains overlap A-CSP:1, A-CSP:2, and A-CSP:3
                    //    The user queries for tag1, and tag2.
                    //    Ports i*.1.9988 and i*.2.9988 will be chosen, INCLUDING i*.3.9988 via port i.14.9988's sub domains.
                    // The goal is to include as many port connections as possible, while limiting the number of queries.  The point being that we don't want to hop between the same port
                    // multiple times while routing to the A-CSP device list.
                    List<Subject> originator = SubjectDomainMap.SubjectsList;
                    List<Domain> originatingDomains = SubjectDomainMap.DomainsList;

                    // In Preserved style each originating subject keeps its own query, so the two
                    // lists are read in step: originator[i] pairs with originatingDomains[i], and
                    // both must have the same length and order. A duplicate subject makes
                    // Dictionary.Add throw.
                    if (InputSubjects.Style == SubjectStyle.Preserved)
                    {
                        Dictionary<Subject, QuerySubjects> tempResult = new();

                        // Create a query for each originator
                        for (int i = 0; i < originator.Count; i++)
                        {
                            Subject query = originator[i];
                            QuerySubjects querySubjects = QuerySubjects.BuildFromDomain(originatingDomains[i])
                                                ?? QuerySubjects.GetEmpty(query.IOStyle);
                            tempResult.Add(query, querySubjects);
                        }

                        return tempResult;
                    }

                    // In any other style every domain goes into one union query keyed by the first
                    // subject, so results for all originators end up under that one key.
                    Subject template = originator[0];
                    QuerySubjects union = QuerySubjects.BuildFromDomains(originatingDomains) ??
                                          QuerySubjects.GetEmpty(template.IOStyle);
                    return new Dictionary<Subject, QuerySubjects> { { template, union } };
                }

                // We don't always track the subjects that were originally requested by the user, such
                // as the case when we return all results.  This is when the SubjectsList would be empty.
                // QuerySubjects were always created from some sort of container, even if the original thing that was
                // queried originally returned only a subject.
                QuerySubjects emptySubjectsQuerySubjects = QuerySubjects.BuildFromDomain(SubjectDomainMap.GetDomain(unknownSourceSubject))
                                            ?? QuerySubjects.GetEmpty(unknownSourceSubject.IOStyle);
                return new Dictionary<Subject, QuerySubjects>
                    { { unknownSourceSubject, emptySubjectsQuerySubjects } };
            }
        }

        /// <summary>
        /// Gets the current results.  If there was never a query, this query will be run to
        /// set the initial results.  If results are already available or can be derived from
        /// nothing, this will simply return those results.  Note, that this is an expensive call
        /// because it MIGHT result in a query being run.
        /// </summary>
        internal EditorScopeEditorSerializer ConnectNetworkAndReplaceBuilder
        {
            get
            {
                // The getter can run a full blocking query while holding the lock.
                lock (rootSyncObjectAndcontainerDisposed)
                {
                    // An inactive instance returns null without touching the cache.
                    if (!ClearRegistryAndReplaceBuilder)
                    {
                        return null;
                    }

                    if (LastQueryResults == null)
                    {
                        // This is pretty dumb.  If we already have actual results, then
                        // we could possibly return a state that was kind of a partial
                        // representation of a query for what the user asked.  For instance,
                        // if this is a wildcard query, then the results will not have
                        // been correctly loaded.  However, if they were using the Results property
                        // in the first place it means they are not doing a regular query.
                        // For instance, HandleRoutesUnmade and HandleRoutesMade don't call this.
                        // This is only called from the StatusChanged and NameChanged handlers
                        // who don't have other means to create partial states and need to resolve
                        // results.  The only other possibility is GetAllResults, in which case
                        // ResolveResults is never entered into, or it IS entered into
                        // in the case when results were never queried for, in which case,
                        // results aren't available anyways and the result of this
                        // query is the one that is actually required.
                        return ResolveResults();
                    }

                    return LastQueryResults;
                }
            }
        }

        /// <summary>
        /// Resolves the results cache.
        /// </summary>
        private EditorScopeEditorSerializer ResolveResults()
        {
            // Hack - since query results are processed serially and results are added to this thing as they
            // come back during a serial call, its important not to cancel at some point in between.  We don't currently
            // care about checking for cancelation here.
            SetBusy(true);
            try
            {

            // Clearing first means that if no query could be built, LastQueryResults stays null
            // instead of keeping stale results, and callers read that null as "no results".
            LastQueryResults = null;
            Dictionary<Subject, MemoryLayoutEditorSerializer> collectedResults = new Dictionary<Subject, MemoryLayoutEditorSerializer>();

            foreach (KeyValuePair<Subject, QuerySubjects> querySubjectsKeyValuePair in QuerySubjectsByOrigin)
            {
                Query query = RebuildServerAndReplaceBuilder(querySubjectsKeyValuePair.Value);
                if (query != null)
                {
                    // A subject whose rebuilt query comes back null gets no cache, so it is absent
                    // from the new results; a later diff that looks that subject up will not find
                    // it and returns null.
                    collectedResults.Add(querySubjectsKeyValuePair.Key, new MemoryLayoutEditorSerializer(query));
                }
            }

            // Every cache is filled concurrently and the method waits for all of them before
            // publishing, so LastQueryResults never holds a partly filled set. The caller's lock
            // stays held for the whole fill, so other locked members wait behind it.
            Parallel.ForEach(collectedResults.Values, cache => cache.ViewServer());
            if (collectedResults.Count > 0)
            {
                LastQueryResults = new EditorScopeEditorSerializer(collectedResults);
            }
            }
            finally
            {
                // Sent even if a query build or a cache fill throws.
                SetBusy(false);
            }

            return LastQueryResults;
        }

        /// <summary>
        /// Initializes the RoutingClient object if it is not already initialized.  Returns true
        /// if ResolveResults needs to be called.
        /// </summary>
        public override bool ReplaceResourceAndReplaceBuilder(SubjectCollection subjects)
        {
            lock (rootSyncObjectAndcontainerDisposed)
            {
                // Always clear out the results because this will do a new
                // query now.
                if (!base.ReplaceResourceAndReplaceBuilder(subjects))
                {
                    return false;
                }

                // Cached results are dropped so the next read re-queries for the new subjects.
                LastQueryResults = null;

                // The maintainer is created only once and is reused across re-initialisation; it
                // is released only by cleanup or dispose.
                if (Maintainer == null)
                {
                    Maintainer = new ActivatorContextEditorSerializer(this);
                }

                return true;
            }
        }

        /// <summary>
        /// Perform cleanup if the object was Initialized
        /// </summary>
        public override void ConnectPackageAndReplaceBuilder()
        {
            lock (rootSyncObjectAndcontainerDisposed)
            {
                // The base cleanup runs even if disposing the maintainer throws.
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
                    base.ConnectPackageAndReplaceBuilder();
                }
            }
        }

        /// <summary>
        /// Releases the maintainer, the cached results and the event subscribers.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            lock (rootSyncObjectAndcontainerDisposed)
            {
                try
                {
                    // The maintainer is disposed only on the managed path, but the results and all
                    // four subscriber lists, the busy event's included, are cleared either way.
                    if (canDisposeManagedResources && Maintainer != null)
                    {
                        Maintainer.Dispose();
                        Maintainer = null;
                    }

                    LastQueryResults = null;

                    // Clearing the subscriber lists stops any later notification from reaching a
                    // listener of a disposed instance.
                    lockDisposedAndcontainerDisposed = null;
                    fontDisposedAndcontainerDisposed = null;
                    generatorCountAndcontainerDisposed = null;
                    nodeSetAndcontainerDisposed = null;
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }

        internal bool DeleteWindowAndReplaceBuilder()
        {
            // For the results scope to be correct in HandleStatusChanged and HandleNameChanged,
            // filtered results need to be kept in sync.

            EditorScopeEditorSerializer oldResults, newResults;

            lock (rootSyncObjectAndcontainerDisposed)
            {
                if (!ClearRegistryAndReplaceBuilder)
                {
                    return false;
                }

                // Get a copy of the current results.
                oldResults = LastQueryResults;

                // Get the latest results.
                newResults = ResolveResults();
            }

            // When the new resolve yields null, everything in the old results is reported removed;
            // otherwise the old-minus-new difference is reported removed and the whole new set is
            // reported added.
            NotifyResultChanges(oldResults, newResults);
            return true;
        }

        protected ulong ChangeTeltanexAndReplaceBuilder(Subject containerId)
        {
            // Callers must ensure that LastQueryResults is non-null, since it is dereferenced
            // directly. A missing subject is traced and yields 0.
            if (LastQueryResults.PublishSelection.TryGetValue(containerId, out MemoryLayoutEditorSerializer results))
            {
                return results.Id;
            }

            TraceSource.TraceEvent(TraceEventType.Warning, 0, "Could not find a ResultsCache for {0}", containerId);

            return 0;
        }

        /// <summary>
        /// Returns the Routing results for each of the requested subjects. Note that if
        /// the query returns results that the requested subject doesn't know about
        /// (for instance when using * subjects), those results aren't returned here.
        /// </summary>
        protected Dictionary<Subject, RoutingQueryResult[]> FormatDirectoryAndReplaceBuilder()
        {
            // A query that has never run yields null rather than triggering a first query; only an
            // existing result set is refreshed.
            if (LastQueryResults == null)
            {
                return null;
            }

            // The refresh replaces LastQueryResults, which is why it is checked for null a second
            // time.
            ResolveResults();

            if (LastQueryResults == null)
            {
                return null;
            }

            Dictionary<Subject, RoutingQueryResult[]> returnable = new();

            foreach (KeyValuePair<Subject, MemoryLayoutEditorSerializer> resultsCache in LastQueryResults)
            {
                returnable[resultsCache.Key] = resultsCache.Value.GenerateAssembly<RoutingQueryResult>();
            }

            return returnable;
        }

        /// <summary>
        /// Returns the Routing results as an array of SubjectRoutingResult
        /// for each of the requested subjects. If the requested subject that
        /// was queried was a wildcard, then this method will return each of
        /// the resolved subjects instead.
        ///
        /// For example, if a query was made for a.7, but it resolved a.1, a.2, and a.3
        /// because a.7 is a one to many connection, then the results will reflect
        /// the individual results for a.1, a.2, and a.3, and NOT a.7.
        /// </summary>
        protected List<SubjectAndQueryResults> GenerateContextAndReplaceBuilder()
        {
            // The pre-refresh results are snapshotted before ResolveResults replaces them; they
            // are what the diff below runs against.
            EditorScopeEditorSerializer currentResults = LastQueryResults;

            if (currentResults == null)
            {
                return null;
            }

            ResolveResults();

            if (LastQueryResults == null)
            {
                // This really doesn't make sense, but must be handled.
                return null;
            }

            Dictionary<Subject, MemoryLayoutEditorSerializer> lastResultsPerSubject = new Dictionary<Subject, MemoryLayoutEditorSerializer>();

            foreach (KeyValuePair<Subject, MemoryLayoutEditorSerializer> collection in LastQueryResults)
            {
                lastResultsPerSubject[collection.Key] = collection.Value;
            }

            List<SubjectAndQueryResults> differentialResultsPerSubject = new List<SubjectAndQueryResults>();

            foreach (KeyValuePair<Subject, MemoryLayoutEditorSerializer> oldCollection in currentResults)
            {
                Subject oldSubject = oldCollection.Key;

                PriroraAssert.Assert(oldSubject != null, "subject != null");

                // Any old subject that is missing from the fresh results aborts the whole diff
                // with null rather than returning a partial delta.
                if (!lastResultsPerSubject.TryGetValue(oldSubject, out MemoryLayoutEditorSerializer newCollection))
                {
                    TraceSource.TraceEvent(
                        TraceEventType.Error,
                        0,
                        $"There was a problem updating query results. {oldSubject} does not exist in the new results.");
                    return null;
                }

                // Get the most finite ends in the results cache
                List<RoutingQueryResult> endsInNewCollection = new List<RoutingQueryResult>();
                foreach (RoutingQueryResult newestRouteInCollection in newCollection)
                {
                    // Routes are compared by their most nested end, so two results that differ
                    // only in outer hops count as the same end.
                    RoutingQueryResult mostNestedRoute = newestRouteInCollection.GetMostNestedFromLinearTree();
                    if (mostNestedRoute != null)
                    {
                        endsInNewCollection.Add(mostNestedRoute);
                    }
                }

                // Always include the most finite portions of the last collection routes if
                // they aren't already included in the new collection.
                List<RoutingQueryResult> endsInOldCollection = new List<RoutingQueryResult>();
                foreach (RoutingQueryResult oldestRouteInCollection in oldCollection.Value)
                {
                    RoutingQueryResult mostNestedRoute = oldestRouteInCollection.GetMostNestedFromLinearTree();
                    // The old route itself, not its nested end, is what gets reported, so
                    // listeners receive the full old entry for each end that disappeared. When the
                    // old route has no nested end, the null that is looked up matches nothing,
                    // because null ends are never stored from the new collection.
                    if (!endsInNewCollection.Contains(mostNestedRoute))
                    {
                        // This end doesn't exist in the new collection, so return it
                        endsInOldCollection.Add(oldestRouteInCollection);
                    }
                }

                if (endsInOldCollection.ChangeProcess())
                {
                    // Keep the delta in results
                    differentialResultsPerSubject.Add(new SubjectAndQueryResults(oldCollection.Key, endsInOldCollection.ToArray(), newCollection.Id));
                }
            }

            return differentialResultsPerSubject;
        }

        /// <summary>
        /// Reports the results that were removed and the results that are now current.
        /// </summary>
        /// <param name="removedResults"></param>
        /// <param name="currentResults"></param>
        private void NotifyResultChanges(EditorScopeEditorSerializer removedResults, EditorScopeEditorSerializer currentResults)
        {
            // Null out the first queried results. With no current results to filter against, the
            // removed ones are raised directly.
            if (currentResults == null)
            {
                if (removedResults != null)
                {
                    SubjectAndQueryResults[] allRemoved = ActivatorLoaderEditorSerializer.ChangeProcess(removedResults).GenerateAssembly<SubjectAndQueryResults>();
                    if (allRemoved.Length > 0)
                    {
                        OnResultsRemoved(new SubjectsAndQueryResultsEventArgs(allRemoved, Id));
                    }
                }

                return;
            }

            // Null out the last queried results
            if (removedResults != null)
            {
                NotifyResultsRemoved(ActivatorLoaderEditorSerializer.ReplaceBuilder(removedResults, currentResults));
            }

            // Send for classes that want to know what was added, i.e., new results that weren't in the old results
            NotifyResultsAdded(ActivatorLoaderEditorSerializer.ChangeProcess(currentResults));
        }

        /// <summary>
        /// Notifies the consuming application that results were added.
        /// </summary>
        /// <param name="previouslyUnknownResults"></param>
        private bool NotifyResultsAdded(IEnumerable<SubjectAndQueryResults> previouslyUnknownResults)
        {
            PriroraAssert.Assert(previouslyUnknownResults != null, "refreshedResults != null");

            // The sequence is materialised once before the lock, so a lazy enumerable is walked
            // exactly once.
            SubjectAndQueryResults[] resultsToReturn = previouslyUnknownResults.GenerateAssembly<SubjectAndQueryResults>();

            if (resultsToReturn.Length == 0)
            {
                return false;
            }

            SubjectAndQueryResults[] updatedResults;

            lock (rootSyncObjectAndcontainerDisposed)
            {
                if (!ClearRegistryAndReplaceBuilder)
                {
                    return false;
                }

                // The incoming entries are passed through the current results inside the lock, and
                // only that output is sent. If the results were cleared in the meantime, or
                // nothing survives, no event fires.
                updatedResults = LastQueryResults?.GenerateAssembly(resultsToReturn);

                if (updatedResults == null || updatedResults.Length == 0)
                {
                    return false;
                }
            }

            // The event is raised outside the lock so that handlers can call back into this object
            // without deadlocking.
            OnResultsAdded(new SubjectsAndQueryResultsEventArgs(updatedResults, Id));
            return true;
        }

        /// <summary>
        /// Notifies the consuming application that results were removed.
        /// </summary>
        /// <param name="removedResults"></param>
        private bool NotifyResultsRemoved(IEnumerable<SubjectAndQueryResults> removedResults)
        {
            PriroraAssert.Assert(removedResults != null, "removedResults != null");

            SubjectAndQueryResults[] resultsToReturn = removedResults.GenerateAssembly<SubjectAndQueryResults>();

            if (resultsToReturn.Length == 0) return false;

            SubjectAndQueryResults[] updatedResults;

            lock (rootSyncObjectAndcontainerDisposed)
            {
                if (!ClearRegistryAndReplaceBuilder) return false;

                // This applies the same filter against the current results as the added path,
                // again inside the lock.
                updatedResults = LastQueryResults?.GenerateAssembly(resultsToReturn);

                if (updatedResults == null || updatedResults.Length == 0) return false;
            }

            // The event is raised outside the lock for the same reason as OnResultsAdded.
            OnResultsRemoved(new SubjectsAndQueryResultsEventArgs(updatedResults, Id));
            return true;
        }

        /// <summary>
        /// Sends additional subjects to the network for notification.
        /// </summary>
        /// <param name="subjects"></param>
        private void RequestNetworkRefresh(SubjectCollection subjects)
        {
            // A deep clone is sent so that handlers cannot mutate the caller's subject collection.
            OnNetworkRefreshRequested(new SubjectCollectionEventArgs((SubjectCollection)subjects.DeepClone()));
        }

        /// <summary>
        /// Reports whether results are currently being resolved
        /// </summary>
        /// <param name="isBusy"></param>
        private void SetBusy(bool isBusy)
        {
            OnBusyChanged(new BoolValueEventArgs(isBusy));
        }

        /// <summary>
        /// Determines if the route is applicable to the ResultsManager based on its provided Layer flags
        /// </summary>
        /// <param name="routingResult"></param>
        protected bool ChangeConditionAndReplaceBuilder(Route routingResult)
        {
            // A route counts only when its layer flag is set in Layers; with Layers unset, every
            // route is filtered out.
            return Layers.HasBitFlag(routingResult.Layer);
        }

        /// <summary>
        /// Updates the display names of the cached results for renamed addresses and
        /// reports the changed results.
        /// </summary>
        /// <param name="namedEntities"></param>
        internal void ConnectCommandAndReplaceBuilder(IEnumerable<NameChangedEventArgs<Address>> namedEntities)
        {
            List<SubjectAndQueryResults> refreshedRouteResults;

            lock (rootSyncObjectAndcontainerDisposed)
            {
                if (!ClearRegistryAndReplaceBuilder) return;
                if (LastQueryResults == null) return;

                refreshedRouteResults = new List<SubjectAndQueryResults>();

                foreach (KeyValuePair<Subject, MemoryLayoutEditorSerializer> oldCollection in LastQueryResults)
                {
                    List<RoutingQueryResult> newCollection = new List<RoutingQueryResult>();

                    MemoryLayoutEditorSerializer resultsCache = oldCollection.Value;

                    // Only entries already cached are renamed; ids unknown to a cache are skipped
                    // for that subject.
                    foreach (NameChangedEventArgs<Address> namedEntity in namedEntities)
                    {
                        RoutingQueryResult result = resultsCache.AllocateEditor(namedEntity.Id);

                        if (result != null)
                        {
                            // The cached result is changed in place, so readers of
                            // LastQueryResults see the new name at once.
                            result.DisplayName = namedEntity.NewName;
                            newCollection.Add(result);
                        }
                    }

                    // Subjects with no matching entry are left out, so listeners receive only the
                    // subjects that changed.
                    if (newCollection.Count <= 0) continue;

                    refreshedRouteResults.Add(new SubjectAndQueryResults(
                        oldCollection.Key, newCollection.ToArray(), resultsCache.Id));
                }
            }

            if (refreshedRouteResults.Count > 0)
            {
                // Renamed entries go out through the added event, so listeners treat them as
                // replacements of existing results.
                NotifyResultsAdded(refreshedRouteResults);
            }
        }

        /// <summary>
        /// Updates the online state of the cached results for addresses whose status changed
        /// and reports the changed results.
        /// </summary>
        /// <param name="statusedAddresses"></param>
        internal void PrintClientAndReplaceBuilder(IEnumerable<NetworkStatusEventArgs<Address>> statusedAddresses)
        {
            List<SubjectAndQueryResults> refreshedRouteResults;

            lock (rootSyncObjectAndcontainerDisposed)
            {
                if (!ClearRegistryAndReplaceBuilder) return;
                if (LastQueryResults == null) return;

                refreshedRouteResults = new List<SubjectAndQueryResults>();

                foreach (KeyValuePair<Subject, MemoryLayoutEditorSerializer> oldCollection in LastQueryResults)
                {
                    List<RoutingQueryResult> newCollection = new List<RoutingQueryResult>();

                    MemoryLayoutEditorSerializer resultsCache = oldCollection.Value;

                    foreach (NetworkStatusEventArgs<Address> statusedAddress in statusedAddresses)
                    {
                        RoutingQueryResult result = resultsCache.AllocateEditor(statusedAddress.Id);

                        if (result != null)
                        {
                            // Any status other than Online is stored as offline.
                            result.IsOnline = statusedAddress.Status == NetworkStatus.Online;
                            newCollection.Add(result);
                        }
                    }

                    if (newCollection.Count <= 0) continue;

                    refreshedRouteResults.Add(new SubjectAndQueryResults(
                        oldCollection.Key, newCollection.ToArray(), resultsCache.Id));
                }
            }

            if (refreshedRouteResults.Count > 0)
            {
                // Status changes go out as additions so that listeners overwrite their existing
                // entries.
                NotifyResultsAdded(refreshedRouteResults);
            }
        }

        /// <summary>
        /// Intercepts notification that something knew about something that was potentially
        /// described by this object so we can determine what was added or removed based
        /// on this new information.
        /// </summary>
        internal virtual void DisconnectConnectionAndReplaceBuilder(IList<Route> newRoutes)
        {
            // The guard avoids reading Count and formatting the message when verbose tracing is
            // off.
            if (TraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                TraceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "HandleRoutesMade processing {0} routes",
                    newRoutes.Count);
            }

            bool wasAlwaysExternal = false;
            SubjectCollection externalNetworkRefreshSources = null;
            List<SubjectAndQueryResults> removedResults, addedResults;

            lock (rootSyncObjectAndcontainerDisposed)
            {
                if (!ClearRegistryAndReplaceBuilder)
                {
                    return;
                }

                List<Route> applicableRoutes = new List<Route>(newRoutes.Count);
                for (int i = 0; i < newRoutes.Count; i++)
                {
                    Route routingResult = newRoutes[i];
                    if (ChangeConditionAndReplaceBuilder(routingResult))
                    {
                        applicableRoutes.Add(routingResult);
                    }
                }

                // A batch with no route in the requested layers causes no recomputation and no
                // events.
                if (!applicableRoutes.ChangeProcess()) return;

                // A network refresh is requested only for Json-style input and only when some new
                // route touches an address of a requested subject's domain or its sub domains.
                if (InputSubjects.Count > 0 &&
                    InputSubjects.PublishSelection().IOStyle == RoutingAssignerArgs.IoStyle.Json &&
                    applicableRoutes.ChangeProcess(IsRouteOfInterest))
                {
                    externalNetworkRefreshSources = DisconnectPluginAndReplaceBuilder;
                    wasAlwaysExternal = true;
                }

                // The derived class computes both deltas under the lock; notification happens
                // after the lock is released.
                removedResults = QuoteTextFileAndReplaceBuilder(applicableRoutes, out addedResults);
            } // lock

            if (removedResults is {Count: > 0})
            {
                NotifyResultsAdded(removedResults);
            }

            if (addedResults is {Count: > 0})
            {
                NotifyResultsAdded(addedResults);
            }

            // The refresh is raised last, after the result events, and outside the lock.
            if (wasAlwaysExternal && externalNetworkRefreshSources != null)
            {
                RequestNetworkRefresh(externalNetworkRefreshSources);
            }
        }

        /// <summary>
        /// Gets whether results affected by removed routes are reported as removed
        /// instead of as updated.
        /// </summary>
        protected virtual bool ConnectDeploymentAndReplaceBuilder
        {
            get { return false; }
        }

        /// <summary>
        /// Intercepts notification that something knew about something that was potentially
        /// described by this object so we can determine what was added or removed based
        /// on this new information.
        /// </summary>
        /// <param name="deadRoutes"></param>
        internal virtual void UnregisterDiskAndReplaceBuilder(IList<Route> deadRoutes)
        {
            TraceSource.TraceEvent(
                TraceEventType.Verbose,
                0,
                "HandleRoutesUnmade processing {0} routes",
                deadRoutes.DisconnectPage());

            bool wasAlwaysExternal = false;
            SubjectCollection externalNetworkRefreshSources = null;
            List<SubjectAndQueryResults> removedResults, addedResults;

            lock (rootSyncObjectAndcontainerDisposed)
            {
                if (!ClearRegistryAndReplaceBuilder)
                {
                    return;
                }

                List<Route> applicableRoutes = new List<Route>(deadRoutes.Count);
                for (int i = 0; i < deadRoutes.Count; i++)
                {
                    Route routingResult = deadRoutes[i];
                    if (ChangeConditionAndReplaceBuilder(routingResult))
                    {
                        applicableRoutes.Add(routingResult);
                    }
                }

                if (!applicableRoutes.ChangeProcess()) return;

                // Unlike the routes-made path, the refresh here does not depend on any route
                // touching the subject addresses; Json-style input alone is enough.
                if (InputSubjects.ChangeProcess() &&
                    InputSubjects.LoadMenu().IOStyle == RoutingAssignerArgs.IoStyle.Json)
                {
                    externalNetworkRefreshSources = DisconnectPluginAndReplaceBuilder;
                    wasAlwaysExternal = true;
                }

                removedResults = ProcessLineAndReplaceBuilder(applicableRoutes, out addedResults);
            } // lock

            bool sendRemoved = removedResults != null && removedResults.Count > 0;
            bool sendAdded = addedResults != null && addedResults.Count > 0;

            // The property decides whether both deltas are reported through the removed event or
            // through the added event; the default sends both as added.
            if (ConnectDeploymentAndReplaceBuilder)
            {
                // Routing listing wants to know about removed stuff too, since it
                // would expose internal routes, and double routes due to transient
                // ips due to adapter rules.
                if (sendRemoved)
                {
                    NotifyResultsRemoved(removedResults);
                }
                if (sendAdded)
                {
                    NotifyResultsRemoved(addedResults);
                }
            }
            else
            {
                if (sendRemoved)
                {
                    NotifyResultsAdded(removedResults);
                }
                if (sendAdded)
                {
                    NotifyResultsAdded(addedResults);
                }
            }

            if (wasAlwaysExternal && externalNetworkRefreshSources != null)
            {
                RequestNetworkRefresh(externalNetworkRefreshSources);
            }
        }

        /// <summary>
        /// Determines whether the route uses an address routed to the domain of one of the
        /// given subjects or to one of that domain's sub domains.
        /// </summary>
        private bool RouteUsesSubjectAddresses(IEnumerable<Subject> originalSubjects, Route potentiallyInterestingRoute)
        {
            foreach (Subject original in originalSubjects)
            {
                // Null subjects, and subjects with no mapped domain, are skipped rather than
                // failing.
                if (original == null) continue;

                Domain domain = SubjectDomainMap?.GetDomain(original);

                if (domain==null)
                {
                    continue;
                }

                // Get all of the domains that are connected to this route bank.
                foreach (var childDomain in NetManager.Instance.Domains.GetSubDomains(domain.Address, RoutingAssignerArgs.IoStyle.Unknown, Signals.None))
                {
                    Address[] childPort = RouteDatabase.Instance.GetRoutedAddresses(childDomain.Address);
                    if (childPort != null && childPort.ChangeProcess(potentiallyInterestingRoute.UsesAddress))
                    {
                        return true;
                    }
                }

                Address[] port = RouteDatabase.Instance.GetRoutedAddresses(domain.Address);
                if (port != null && port.ChangeProcess(potentiallyInterestingRoute.UsesAddress))
                {
                    return true;
                }
            }

            return false;
        }

        public event EventHandler<SubjectsAndQueryResultsEventArgs> lockDisposedAndcontainerDisposed;

        private void OnResultsAdded(SubjectsAndQueryResultsEventArgs e)
        {
            lockDisposedAndcontainerDisposed?.Invoke(this, e);
        }

        public event EventHandler<SubjectsAndQueryResultsEventArgs> fontDisposedAndcontainerDisposed;

        private void OnResultsRemoved(SubjectsAndQueryResultsEventArgs e)
        {
            fontDisposedAndcontainerDisposed?.Invoke(this, e);
        }

        public event EventHandler<SubjectCollectionEventArgs> generatorCountAndcontainerDisposed;

        private void OnNetworkRefreshRequested(SubjectCollectionEventArgs e)
        {
            generatorCountAndcontainerDisposed?.Invoke(this, e);
        }

        public event EventHandler<BoolValueEventArgs> nodeSetAndcontainerDisposed;

        private void OnBusyChanged(BoolValueEventArgs e)
        {
            nodeSetAndcontainerDisposed?.Invoke(this, e);
        }

        /// <summary>
        /// This checks against the live input subjects, so it must be called while those subjects
        /// are stable, as it is under the lock in the routes-made path.
        /// </summary>
        private bool IsRouteOfInterest(Route route)
        {
            return RouteUsesSubjectAddresses(InputSubjects, route);
        }
    }
}
