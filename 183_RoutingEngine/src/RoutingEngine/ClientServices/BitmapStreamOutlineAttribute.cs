/*
 * Keeps a cache of query results for each input subject. It reruns the queries when the cache is
 * cleared or a refresh is forced, and raises events that describe results being added or removed.
 * RunQueries asks the subclass for one query per entry of QuerySubjectsBySubject, builds those
 * queries in parallel, and stores the wrapped results in LastQueryResults. Domain-manager and
 * routing-server callbacks take the managerIDAnduserDataMap lock, filter the change, and collect
 * affected results inside the lock. Most events are raised after the lock is released, and every
 * result event carries this instance's Id. Selection changes and teardown clear the cache, and
 * they create or dispose the Maintainer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Querying;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using System.Diagnostics;
using System.Collections;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Subclasses supply three hooks. BuildAndReplacePage handles made routes,
    /// RebuildDeploymentAndReplacePage handles unmade routes, and FreePageAndReplacePage turns one
    /// set of query subjects into a query.
    /// </summary>
    abstract class BitmapStreamOutlineAttribute : ProcessEditorOutlineAttribute, IHandlesUpdates, IHandlesDomainManagerUpdates, IHandlesRoutingServerUpdates
    {
        internal BitmapStreamOutlineAttribute(ISessionContext sessionContext, int id, SubjectsToDomainsMapper subjectsToDomainsMapper)
            : base(sessionContext, id, subjectsToDomainsMapper)
        {
        }

        /// <summary>
        /// HandleRoutesMade calls this while holding the lock, passing only the routes whose layer
        /// passes OrderTreeNodeAndReplacePage. Both the returned list and the out list may be null,
        /// and the caller checks each for null and for a count of zero.
        /// </summary>
        protected abstract List<SubjectAndQueryResults> BuildAndReplacePage(IEnumerable<Route> routes, out List<SubjectAndQueryResults> removedResults);

        /// <summary>
        /// HandleRoutesUnmade uses this counterpart under the same lock. Which report method the
        /// results go through depends on DetachGroupAndReplacePage.
        /// </summary>
        protected abstract List<SubjectAndQueryResults> RebuildDeploymentAndReplacePage(IEnumerable<Route> routes, out List<SubjectAndQueryResults> removedResults);

        /// <summary>
        /// RunQueries calls this once per entry of QuerySubjectsBySubject. A null return leaves
        /// that subject out of the results, and if every call returns null the cache is left null.
        /// </summary>
        protected abstract Query FreePageAndReplacePage(QuerySubjects querySubjects);

        /// <summary>
        /// Gets whether or not this instance has 
        /// usable query processing data.
        /// </summary>
        public bool HasValidProcessingData
        {
            // Reads the base flag without taking the lock, so the value may change right after it
            // is read.
            get { return OpenViewAndReplacePage; }
        }

        /// <summary>
        /// The latest query results.
        /// </summary>
        private XmlFileDesignerOutlineAttribute lastQueryResults;
        /// <summary>
        /// Null means "not yet queried" or "invalidated". RegisterTeltanexAndReplacePage reruns the
        /// queries on the next read. It also stays null after a run that produced no queries.
        /// </summary>
        protected XmlFileDesignerOutlineAttribute LastQueryResults
        {
            get { return lastQueryResults; }
            private set { lastQueryResults = value; }
        }

        /// <summary>
        /// Created on the first successful DeployMemoryAndReplacePage and reused on later ones. It
        /// is disposed and set to null by UncheckAssemblyAndReplacePage, and by Dispose when
        /// managed resources are being disposed.
        /// </summary>
        private ConditionTokenOutlineAttribute maintainer;
        private ConditionTokenOutlineAttribute Maintainer
        {
            get { return maintainer; }
            set { maintainer = value; }
        }

        private AddressingScope addressingScope = AddressingScope.Any;
        internal AddressingScope AddressingScope
        {
            get { return addressingScope; }
            set { this.addressingScope = value; }
        }

        private GroupingMode groupingMode;
        internal GroupingMode GroupingMode
        {
            get { return groupingMode; }
            set { groupingMode = value; }
        }

        private String[] tagFilters;
        internal String[] TagFilters
        {
            get { return tagFilters; }
            set { this.tagFilters = value; }
        }

        private Signals signals;
        internal Signals Signals
        {
            get { return signals; }
            set { signals = value; }
        }

        /// <summary>
        /// OrderTreeNodeAndReplacePage checks each route's Layer against these flags, so this
        /// decides which routes the route handlers look at.
        /// </summary>
        private Layers layers;
        internal Layers Layers
        {
            get { return layers; }
            set { layers = value; }
        }

        /// <summary>
        /// Keys: Input subjects.
        /// Values: Corresponding query subjects.
        /// </summary>
        private Dictionary<Subject, QuerySubjects> QuerySubjectsBySubject
        {
            get
            {
                // This key is used when there is no map or the map has no subject list. Its
                // IOStyle comes from InputSubjects.
                Subject inputItem = new Subject(InputSubjects.IOStyle);
                var map = SubjectDomainMap;
                // With no map, the result still holds one entry with empty query subjects, so
                // RunQueries still asks the subclass for one query.
                if (map == null)
                    return new Dictionary<Subject, QuerySubjects>
                    {
                        {inputItem, QuerySubjects.GetEmpty(inputItem.IOStyle)},
                    };

                // SubjectsList and DomainsList are read as parallel lists, so subjects[i] is
                // paired with domains[i].
                if (map.SubjectsList.Count > 0)
                {
                    // List-based map.
                    var subjects = map.SubjectsList;
                    var domains = map.DomainsList;

                    // Each subject gets the query subjects of its own domain.
                    if (InputSubjects.Style == SubjectStyle.AppName)
                    {
                        var subjectCollections = new Dictionary<Subject, QuerySubjects>();
                        for (int i = 0; i < subjects.Count; ++i)
                        {
                            var key = subjects[i];
                            var value = QuerySubjects.BuildFromDomain(domains[i])
                                        ?? QuerySubjects.GetEmpty(key.IOStyle);
                            subjectCollections.Add(key, value);
                        }

                        return subjectCollections;
                    }
                    else
                    {
                        // All domains are merged into one set of query subjects keyed by the first
                        // subject. For example, 3 subjects give a single entry keyed by
                        // subjects[0].
                        var key = subjects[0];
                        var value = QuerySubjects.BuildFromDomains(domains)
                                    ?? QuerySubjects.GetEmpty(key.IOStyle);
                        return new Dictionary<Subject, QuerySubjects>
                        {
                            {key, value},
                        };
                    }
                }
                else
                {
                    // Without a list, the single domain is looked up by the input key. A null
                    // build result falls back to an empty set of the input's IOStyle.
                    var value = QuerySubjects.BuildFromDomain(map.GetDomain(inputItem))
                                ?? QuerySubjects.GetEmpty(inputItem.IOStyle);
                    return new Dictionary<Subject, QuerySubjects>
                    {
                        {inputItem, value},
                    };
                }
            }
        }

        /// <summary>
        /// Gets the latest query results, running the queries first if 
        /// no results are cached. Returns null if there is no usable 
        /// query processing data.
        /// </summary>
        internal XmlFileDesignerOutlineAttribute RegisterTeltanexAndReplacePage
        {
            get
            {
                // Checking and filling the cache under one lock stops two readers from both
                // finding it null and running the queries at the same time. The second reader gets
                // the results the first one stored.
                lock (managerIDAnduserDataMap)
                {
                    if (!OpenViewAndReplacePage)
                        return null;

                    if (LastQueryResults == null)
                    {
                        RunQueries();
                    }

                    return LastQueryResults;
                }
            }
        }

        /// <summary>
        /// Callers must hold the session lock. Clears the cache first, so if a query throws, the
        /// cache stays null rather than stale. The "updating = false" notification is sent even
        /// then.
        /// </summary>
        private XmlFileDesignerOutlineAttribute RunQueries()
        {
            // The true notification is sent before the try block, so if sending it throws, the
            // false notification is never sent.
            ReportUpdatingQueryResults(true);
            try
            {

            LastQueryResults = null;

            // Process each group of <query subject, query> together concurrently.
            var queryResults = new Dictionary<Subject, MethodAttributeOutlineAttribute>();
            // The property builds a new dictionary on each read, so it is read only once here. Its
            // keys are unique, so the Add calls below cannot collide.
            foreach (var queryPair in QuerySubjectsBySubject)
            {
                var query = FreePageAndReplacePage(queryPair.Value);
                if (query != null)
                {
                    queryResults.Add(
                        queryPair.Key,
                        new MethodAttributeOutlineAttribute(query, Id));
                }
            }

            // Each query's BuildMethod runs concurrently, and Parallel.ForEach waits for all of
            // them to finish. A failure surfaces as an AggregateException, which skips the
            // assignment below and leaves the cache null.
            Parallel.ForEach(queryResults.Values, q => q.BuildMethod());

            // When no subject produced a query, LastQueryResults stays null and the method returns
            // null.
            if (queryResults.Count > 0)
            {
                LastQueryResults = new XmlFileDesignerOutlineAttribute(queryResults);
            }
            }
            finally
            {
                ReportUpdatingQueryResults(false);
            }

            return LastQueryResults;
        }

        /// <summary>
        /// The cache is cleared only when the base reports a change, so the next read of
        /// RegisterTeltanexAndReplacePage reruns the queries. When the base returns false, the
        /// cached results are kept.
        /// </summary>
        public override bool DeployMemoryAndReplacePage(SubjectCollection selection)
        {
            lock (managerIDAnduserDataMap)
            {
                if (!base.DeployMemoryAndReplacePage(selection))
                {
                    // No status or other change occurred.
                    return false;
                }

                LastQueryResults = null;

                if (Maintainer == null)
                    Maintainer = new ConditionTokenOutlineAttribute(this,
                        this,
                        Context);
                return true;
            }
        }

        /// <summary>
        /// Teardown runs under the lock. The base teardown is in the finally block, so it still
        /// runs if disposing the Maintainer throws.
        /// </summary>
        public override void UncheckAssemblyAndReplacePage()
        {
            lock (managerIDAnduserDataMap)
            {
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
                    base.UncheckAssemblyAndReplacePage();
                }

            }
        }
        /// <summary>
        /// The Maintainer is disposed only on the managed path, but the cache and the four events
        /// are cleared on both paths. With the events null, later On* calls invoke no handler.
        /// </summary>
        protected override void Dispose(bool canDisposeManagedResources)
        {
            lock (managerIDAnduserDataMap)
            {
                try
                {
                    if (canDisposeManagedResources && Maintainer != null)
                    {
                        Maintainer.Dispose();
                        Maintainer = null;
                    }

                    LastQueryResults = null;

                    addressDisposedAnduserDataMap = null;
                    childLineAnduserDataMap = null;
                    propStoreListAnduserDataMap = null;
                    lastQueryAnduserDataMap = null;
                }
                finally
                {
                    base.Dispose(canDisposeManagedResources);
                }
            }
        }
        /// <summary>
        /// Forces a rerun and reports the difference. Returns false only when
        /// OpenViewAndReplacePage is false, and then the cache is left untouched.
        /// </summary>
        public bool CleanDomainAndReplacePage()
        {
            XmlFileDesignerOutlineAttribute previousResults;
            XmlFileDesignerOutlineAttribute refreshedResults;
            lock (managerIDAnduserDataMap)
            {
                if (!OpenViewAndReplacePage)
                    return false;

                previousResults = LastQueryResults;

                refreshedResults = RunQueries();
            }

            // Called outside the lock. ReportAddedResults and ReportRemovedResults take the lock
            // again themselves before reading the cache.
            ReportResultChanges(previousResults, refreshedResults);
            return true;
        }

        /// <summary>
        /// Handles domain update triggered by a domain unregistration.
        /// </summary>
        /// <param name="deregisteredAddress">The domain that
        /// has been unregistered.</param>
        /// <returns>True if the subject-domain map contains this
        /// unregistered domain.</returns>
        public bool HandleDomainUnregistered(Address deregisteredAddress)
        {
            // The map is read into a local once, so the null check and the domain search use the
            // same map. When a matching address is found, the whole session is torn down through
            // UncheckAssemblyAndReplacePage, which takes the lock itself.
            var map = SubjectDomainMap;
            if (map != null && map.Domains.SearchActivity(
                domain => domain.Address.Equals(deregisteredAddress)))
            {
                UncheckAssemblyAndReplacePage();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs the queries again and returns the routing query results 
        /// of each subject.
        /// </summary>
        /// <returns>The results by subject, or null if there are no results.</returns>
        protected Dictionary<Subject, RoutingQueryResult[]> JoinPackageAndReplacePage()
        {
            // Returns null without running anything when nothing is cached yet. A rerun that
            // yields no queries also gives null.
            if (LastQueryResults == null)
                return null;

            if (RunQueries() == null)
                return null;

            var currentRoutingQueryResults = 
                new Dictionary<Subject, RoutingQueryResult[]>();
            // Iterates the results RunQueries just stored, converting each subject's results
            // through RegisterTreeNode<RoutingQueryResult>.
            foreach (var liveResultsSerializable in LastQueryResults)
            {
                currentRoutingQueryResults[liveResultsSerializable.Key] =
                    liveResultsSerializable.Value.RegisterTreeNode<RoutingQueryResult>();
            }

            return currentRoutingQueryResults;
        }

        /// <summary>
        /// Process the changed query results to determine
        /// added, and removed subjects.
        /// </summary>
        /// <param name="previous">The previous results.</param>
        /// <param name="current">The current results.</param>
        private void ReportResultChanges(XmlFileDesignerOutlineAttribute previous, XmlFileDesignerOutlineAttribute current)
        {
            // When the new run produced nothing, everything found in previous is reported as
            // removed and nothing is reported as added.
            if (current == null)
            {
                // If current is null, then all previous results are removed.
                if (previous != null)
                {
                    var previousResults = DriveTableOutlineAttribute.SearchActivity(previous);
                    ReportRemovedResults(previousResults);
                }

                return;
            }

            // The removed set comes from DriveTableOutlineAttribute.ReplacePage comparing previous
            // with current. It is skipped on the first run, when previous is null.
            if (previous != null)
            {
                var removalResults = DriveTableOutlineAttribute.ReplacePage(
                    previous, current);
                ReportRemovedResults(removalResults);
            }

            // The added report is built from current alone, not from a comparison with previous.
            var addedResults = DriveTableOutlineAttribute.SearchActivity(current);
            ReportAddedResults(addedResults);
        }


        private bool ReportAddedResults(IEnumerable<SubjectAndQueryResults> refreshedResults)
        {
            // Returns false without taking the lock when there is nothing to report. Under the
            // lock, the input is matched against the cached results, and a null cache or no
            // matches also returns false. True means the event was raised.
            PriroraAssert.Assert(refreshedResults != null, "refreshedResults != null");
            var serializables =
                refreshedResults.RegisterTreeNode<SubjectAndQueryResults>();
            if (serializables.Length == 0)
                return false;

            SubjectAndQueryResults[] processedResults;
            lock (managerIDAnduserDataMap)
            {
                if (!OpenViewAndReplacePage)
                    return false;

                // The null-conditional call handles a cache cleared between the caller's work and
                // this lock.
                processedResults = LastQueryResults?.RegisterTreeNode(serializables);

                if (processedResults == null || processedResults.Length == 0)
                    return false;

            }

            // Raised outside the lock so handlers can call back into this instance without
            // blocking on the lock.
            OnResultsAdded(
                new SubjectsAndQueryResultsBySessionEventArgs(
                    processedResults, this.Id));
            return true;
        }


        private bool ReportRemovedResults(IEnumerable<SubjectAndQueryResults> removalResults)
        {
            // Same flow as ReportAddedResults, but it raises the removal event with the entries
            // matched against the current cache.
            PriroraAssert.Assert(removalResults != null, "removedResults != null");
            var serializables =
                removalResults.RegisterTreeNode<SubjectAndQueryResults>();
            if (serializables.Length == 0)
                return false;

            SubjectAndQueryResults[] liveResults;
            lock (managerIDAnduserDataMap)
            {
                if (!OpenViewAndReplacePage)
                    return false;

                liveResults = LastQueryResults?.RegisterTreeNode(serializables);

                if (liveResults == null || liveResults.Length == 0)
                    return false;
            }

            OnResultsRemoved(
                new SubjectsAndQueryResultsBySessionEventArgs(
                    liveResults, this.Id));
            return true;
        }

        private void ReportSelectionToResort(SubjectCollection selectionSetToMerge)
        {
            // Handlers receive a DeepClone of the collection rather than the instance passed in.
            OnSelectionResorted(new SubjectCollectionEventArgs(
                (SubjectCollection)selectionSetToMerge.DeepClone()));
        }

        private void ReportUpdatingQueryResults(bool updatingQueryResults)
        {
            OnUpdatingQueryResults(
                new BoolValueEventArgs(updatingQueryResults));
        }

        /// <summary>
        /// Checks whether this session will be affected by the change in route
        /// for this route.
        /// </summary>
        /// <param name="route">The route involved in the change.</param>
        /// <returns>True if this reliant on the route, and false otherwise.</returns>
        protected bool OrderTreeNodeAndReplacePage(Route route)
        {
            // A route counts as relevant only when its Layer is among the flags set in Layers.
            return Layers.HasBitFlag(route.Layer);
        }

        /// <summary>
        /// Does nothing here. Subclasses can override it to react once a batch of unregistrations
        /// is done.
        /// </summary>
        public virtual void HandleDomainUnregistrationsFinished()
        {
        }

        /// <summary>
        /// For each subject's cached results, every changed Id is looked up with DisconnectPackage,
        /// and matches get the new DisplayName. For example, with 2 subjects and 3 name changes
        /// where one Id is found only under subject A, one entry is built for A holding 1 result
        /// and A's results Id.
        /// </summary>
        public void HandleDomainNamesChanged(
            List<NameChangedEventArgs<Address>> nameChangedEventArgs)
        {
            List<SubjectAndQueryResults> updated;
            lock (managerIDAnduserDataMap)
            {
                if (!OpenViewAndReplacePage)
                    return;

                if (LastQueryResults == null)
                    return;

                updated = new List<SubjectAndQueryResults>();
                foreach (var subjectResultsPair in LastQueryResults)
                {
                    var originals = new List<RoutingQueryResult>();
                    var serializable2 = subjectResultsPair.Value;
                    foreach (var id in nameChangedEventArgs)
                    {
                        var queryResult = serializable2.DisconnectPackage(id.Id);
                        if (queryResult != null)
                        {
                            // The cached result is changed in place while the lock is held, so
                            // later reads of the cache already show the new name.
                            queryResult.DisplayName = id.NewName;
                            originals.Add(queryResult);
                        }
                    }

                    if (originals.Count > 0)
                        updated.Add(new SubjectAndQueryResults(
                            subjectResultsPair.Key,
                            originals.ToArray(),
                            serializable2.Id));

                }
            }

            // The changed results are sent through the added path outside the lock, and
            // ReportAddedResults checks them against the cache again.
            if (updated.Count > 0)
                ReportAddedResults(updated);
        }

        /// <summary>
        /// Same flow as HandleDomainNamesChanged, but it updates IsOnline instead of DisplayName.
        /// </summary>
        public void HandleDomainStatusChanged(
            List<NetworkStatusEventArgs<Address>> networkStatusEventArgs)
        {
            List<SubjectAndQueryResults> updated;
            lock (managerIDAnduserDataMap)
            {
                if (!OpenViewAndReplacePage)
                    return;

                if (LastQueryResults == null)
                    return;

                updated = new List<SubjectAndQueryResults>();
                foreach (var subjectResultsPair in LastQueryResults)
                {
                    var originals = new List<RoutingQueryResult>();
                    var serializable2 = subjectResultsPair.Value;
                    foreach (var id in networkStatusEventArgs)
                    {
                        var queryResult = serializable2.DisconnectPackage(id.Id);
                        if (queryResult != null)
                        {
                            // Only AddressfulHandlerConnected sets IsOnline to true; every other
                            // status sets it to false.
                            queryResult.IsOnline =
                                id.Status == NetworkStatus.AddressfulHandlerConnected;
                            originals.Add(queryResult);
                        }
                    }

                    if (originals.Count > 0)
                        updated.Add(new SubjectAndQueryResults(
                            subjectResultsPair.Key,
                            originals.ToArray(),
                            serializable2.Id));
                }
            }
            if (updated.Count > 0)
                ReportAddedResults(updated);
        }

        /// <summary>
        /// OnResultsAdded raises this, and Dispose sets it to null.
        /// </summary>
        public event EventHandler<SubjectsAndQueryResultsBySessionEventArgs> addressDisposedAnduserDataMap;
        private void OnResultsAdded(SubjectsAndQueryResultsBySessionEventArgs resultsAdded)
        {
            addressDisposedAnduserDataMap?.Invoke(this, resultsAdded);
        }

        /// <summary>
        /// OnResultsRemoved raises this, and Dispose sets it to null.
        /// </summary>
        public event EventHandler<SubjectsAndQueryResultsBySessionEventArgs> childLineAnduserDataMap;
        private void OnResultsRemoved(SubjectsAndQueryResultsBySessionEventArgs resultsRemoved)
        {
            childLineAnduserDataMap?.Invoke(this, resultsRemoved);
        }

        /// <summary>
        /// ReportSelectionToResort raises this with a cloned selection.
        /// </summary>
        public event EventHandler<SubjectCollectionEventArgs> propStoreListAnduserDataMap;
        private void OnSelectionResorted(SubjectCollectionEventArgs subjectCollectionEventArgs)
        {
            propStoreListAnduserDataMap?.Invoke(this, subjectCollectionEventArgs);
        }

        /// <summary>
        /// RunQueries raises this with true before querying and false afterward.
        /// </summary>
        public event EventHandler<BoolValueEventArgs> lastQueryAnduserDataMap;
        private void OnUpdatingQueryResults(BoolValueEventArgs e)
        {
            lastQueryAnduserDataMap?.Invoke(this, e);
        }


        public virtual void HandleRoutesMade(List<Route> routes)
        {

            // Checking the switch first skips formatting the message when verbose tracing is off.
            if (TraceSource.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "HandleRoutesMade processing {0} routes", 
                    routes.Count);
            }


            var shouldResort = false;
            SubjectCollection routesMade = null;
            List<SubjectAndQueryResults> addedResults;
            List<SubjectAndQueryResults> removedResults;
            lock (managerIDAnduserDataMap)
            {
                if (!OpenViewAndReplacePage)
                    return;

                // Filtering, the resort decision and the subclass hook all run under the lock, so
                // they see one consistent cache and selection.
                var relevantRoutes = new List<Route>(routes.Count);
                for (int i = 0; i < routes.Count; i++)
                {
                    Route route = routes[i];
                    if (OrderTreeNodeAndReplacePage(route))
                    {
                        relevantRoutes.Add(route);
                    }
                }

                if (!relevantRoutes.SearchActivity())
                    return;

                // A resort is requested only when there are input subjects, the subject from
                // ShowNetwork has Application IOStyle, and at least one relevant route touches an
                // input subject's domain or sub-domains.
                if (InputSubjects.Count > 0 &&
                    InputSubjects.ShowNetwork().IOStyle == RoutingAssignerArgs.IoStyle.Application &&
                    relevantRoutes.SearchActivity(IsInputAffectedByRoute))
                {
                    // The selection is read inside the lock and reported only after the results
                    // have been reported.
                    routesMade = DeletePluginAndReplacePage;
                    shouldResort = true;
                }

                addedResults = BuildAndReplacePage(relevantRoutes, out removedResults);
            }

            // Results are reported outside the lock: the first list, then the out list, then the
            // resort.
            if (addedResults != null && addedResults.Count > 0)
                ReportAddedResults(addedResults);

            if (removedResults != null && removedResults.Count > 0)
                ReportAddedResults(removedResults);

            if (shouldResort && routesMade != null)
            {
                ReportSelectionToResort(routesMade);
            }
        }

        /// <summary>
        /// Subclasses that return true make HandleRoutesUnmade send both result lists through
        /// ReportRemovedResults.
        /// </summary>
        protected virtual bool DetachGroupAndReplacePage
        {
            get { return false; }
        }

        public virtual void HandleRoutesUnmade(List<Route> routes)
        {
            // Unlike HandleRoutesMade, this trace call is not guarded by a switch check.
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, 
                "HandleRoutesUnmade processing {0} routes", routes.OpenCondition());

            var shouldResort = false;
            SubjectCollection routesUnmade = null;
            List<SubjectAndQueryResults> addedResults;
            List<SubjectAndQueryResults> removedResults;
            lock (managerIDAnduserDataMap)
            {
                if (!OpenViewAndReplacePage)
                    return;

                var relevantRoutes = new List<Route>(routes.Count);
                for (int i = 0; i < routes.Count; i++)
                {
                    Route route = routes[i];
                    if (OrderTreeNodeAndReplacePage(route))
                    {
                        relevantRoutes.Add(route);
                    }
                }

                if (!relevantRoutes.SearchActivity())
                    return;

                // Unlike the made-routes path, the resort here does not check whether a route
                // touches the inputs. It depends only on the inputs and the IOStyle from
                // CopyBuilder.
                if (InputSubjects.SearchActivity() &&
                    InputSubjects.CopyBuilder().IOStyle == RoutingAssignerArgs.IoStyle.Application)
                {
                    routesUnmade = DeletePluginAndReplacePage;
                    shouldResort = true;
                }

                addedResults = RebuildDeploymentAndReplacePage(relevantRoutes, out removedResults);
            }

            // A null list counts as zero, so the report calls below never see null.
            var addedCount = (addedResults?.Count ?? 0);
            var removedCount = (removedResults?.Count ?? 0);
            if (DetachGroupAndReplacePage)
            {
                if (addedCount > 0)
                    ReportRemovedResults(addedResults);

                if (removedCount > 0)
                    ReportRemovedResults(removedResults);

            }
            else
            {
                if (addedResults != null && addedResults.Count > 0)
                    ReportAddedResults(addedResults);

                if (removedResults != null && removedResults.Count > 0)
                    ReportAddedResults(removedResults);
            }


            if (shouldResort && routesUnmade != null)
            {
                ReportSelectionToResort(routesUnmade);
            }
        }

        /// <summary>
        /// Checks whether this session will be affected by the change in route
        /// for this route.
        /// </summary>
        /// <param name="queriedSubject">The outgoing query subject.</param>
        /// <param name="route">The route involved in the change.</param>
        /// <returns>True if this reliant on the route, and false otherwise.</returns>
        private bool IsAffectedByRoute(IEnumerable<Subject> queriedSubject, Route route)
        {
            // Null subjects, and subjects with no domain (including when the map is null), are
            // skipped. An empty input returns false.
            foreach (var subject in queriedSubject)
            {
                if (subject == null)
                    continue;

                var queryDomain = SubjectDomainMap?.GetDomain(subject);
                if (queryDomain == null)
                    continue;

                // Check if the route intersects with any of
                // the subdomains or the domain itself, so that we
                // capture routes exchanged both internally and 
                // externally.
                var subDomainList = NetManager.Instance.Domains.GetSubDomains(queryDomain.Address);
                foreach (var domain in subDomainList)
                {
                    var domainAddresses = RouteDatabase.Instance.GetRoutedAddresses(domain.Address);
                    if (domainAddresses != null &&
                        domainAddresses.Any(route.UsesAddress))
                    {
                        // Short-circuit on the first sub-domain match.
                        return true;
                    }
                }

                // A null address list from the route database counts as no match.
                var addresses = RouteDatabase.Instance.GetRoutedAddresses(queryDomain.Address);
                if (addresses != null &&
                    addresses.Any(route.UsesAddress))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Used as the predicate in HandleRoutesMade's resort check, applying IsAffectedByRoute to
        /// all current input subjects.
        /// </summary>
        private bool IsInputAffectedByRoute(Route route)
        {
            return IsAffectedByRoute(InputSubjects, route);
        }
    }
}
