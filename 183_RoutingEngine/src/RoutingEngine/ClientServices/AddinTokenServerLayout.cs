using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using TraceEventType = System.Diagnostics.TraceEventType;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Represents a query session that was established by a routing service
    /// for a particular client.
    /// </summary>
    public abstract class AddinTokenServerLayout : ActionScopeServerLayout
    {
        /// <summary>
        /// Initializes a new instance of the query session that
        /// associates it with the specified context.
        /// </summary>
        internal AddinTokenServerLayout(PaneListServerLayout nextPropStore, AssemblyAttributeServerLayout syncObjectCache)
            : base(nextPropStore, syncObjectCache)
        {
            // The context is stored here as well as passed to the base, so every null check on
            // Context in this class relies on this assignment.
            Context = nextPropStore;
        }

        /// <summary>
        /// A reference to at least one NavigationEngine project, which used to
        /// determine routes and evaluate the return value of this query.
        /// </summary>
        internal PaneListServerLayout Context
        {
            get { return context; }
            
            private set { context = value; }
        }
        private PaneListServerLayout context;

        /// <summary>
        /// The IO style of the input subjects.
        /// </summary>
        public IoStyle NavigateRegistry
        {
            get
            {
                // The collection is read once into a local so the null check and the IOStyle read
                // both see the same instance.
                SubjectCollection collection = InputSubjects;
                // With no input subjects the session behaves as undirected rather than failing.
                if (collection == null)
                    return IoStyle.Undirected;

                return collection.IOStyle;
            }
        }

        /// <summary>
        /// MaintainSession maintainer.
        /// </summary>
        private ResourceLayoutServerLayout QuerySessionMaintainer
        {
            get
            {
                return querySessionMaintainer;
            }

            set
            {
                querySessionMaintainer = value;
            }
        }
        private ResourceLayoutServerLayout querySessionMaintainer;

        /// <summary>
        /// GroupingFilter.
        /// </summary>
        internal GroupingMode GroupingMode
        {
            get
            {
                return groupingMode;
            }

            set
            {
                groupingMode = value;
            }
        }
        private GroupingMode groupingMode;

        /// <summary>
        /// TagFilters.
        /// </summary>
        internal string[] TagFilters
        {
            get
            {
                return tagFilters;
            }

            set
            {
                tagFilters = value;
            }
        }

        private string[] tagFilters;

        /// <summary>
        /// An object that can be used to synchronize access to this instance.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// The cached query results, evaluated on first access.
        /// </summary>
        internal ActivityServiceServerLayout AttachImage
        {
            get
            {
                // The lock makes lazy evaluation happen at most once per reset, so concurrent
                // readers never run the query twice or see a half-set cache.
                lock (syncRoot)
                {
                    // A null cache means either never evaluated or last evaluation produced
                    // nothing, so an empty query is re-run on every access.
                    if (cachedResults == null)
                        ReRunQueryCore();
                    return cachedResults;
                }
            }
        }
        private ActivityServiceServerLayout cachedResults;

        /// <summary>
        /// Re-evaluates the query of the session, retrieves the results of all
        /// referenced projects and packages their task items as results.
        /// </summary>
        internal ActivityServiceServerLayout RemoveDevice()
        {
            CleanAssistant.TraceEvent(
                TraceEventType.Start, 0, "QuerySession.ReRunQuery");

            try
            {
                // Held across evaluation and the read so the returned cache is the one this call
                // produced.
                lock (syncRoot)
                {
                    ReRunQueryCore();
                    return cachedResults;
                }
            }
            finally
            {
                CleanAssistant.TraceEvent(
                    TraceEventType.Stop, 0, "QuerySession.ReRunQuery");
            }
        }

        /// <summary>
        /// Re-evaluates the query, updates the exposed properties and
        /// dispatches the related notifications.
        /// </summary>
        private ActivityServiceServerLayout ReRunQueryCore()
        {
            CleanAssistant.TraceEvent(
                TraceEventType.Start, 0, "QuerySession.ReRunQueryCore");

            try
            {
                // Reset the exposed query
                cachedResults = null;
                if (Context == null)
                    return null;

                // Prepare the minimal query object
                DeviceEventArgsServerLayout frameImageServerLayout = SubjectDomainMap;
                if (frameImageServerLayout == null)
                    return null;

                NodeServerLayout node = DisconnectTreeNode(frameImageServerLayout, NavigateRegistry);
                // A null node yields a null cache, which callers treat as "no results" and which
                // causes the next AttachImage read to re-evaluate.
                return cachedResults = node != null ? new ActivityServiceServerLayout(node) : null;
            }
            finally
            {
                CleanAssistant.TraceEvent(
                    TraceEventType.Stop, 0, "QuerySession.ReRunQueryCore");
            }
        }

        /// <summary>
        /// Closes the session maintainer after the base clean-up.
        /// </summary>
        public override void TestDomain()
        {
            // Base clean-up runs before the maintainer is closed; the maintainer is only touched
            // under the lock.
            base.TestDomain();
            lock (syncRoot)
            {
                CloseMaintainer();
            }
        }

        /// <summary>
        /// Evaluates the query of the session and identifies any changes which
        /// cause results to be added, changed or removed.
        /// </summary>
        internal bool ReplaceNetwork()
        {
            ActivityServiceServerLayout oldCache;
            ActivityServiceServerLayout newCache=null;

            // Preparation and evaluation happen under the lock, but notifications are raised after
            // it is released so subscriber handlers never run while the session is locked.
            lock(syncRoot)
            {
                // Cannot re-run a query that has not yet been inintilized.
                if (Context == null)
                    return false;

                // Ensure that a query manager has been created
                if (QuerySessionMaintainer == null)
                    QuerySessionMaintainer = new ResourceLayoutServerLayout(this);

                // Ensure that a query order exists
                if (SubjectDomainMap == null)
                {
                    DeviceEventArgsServerLayout order = OrderCondition(InputSubjects);
                    if (order == null)
                        return false;
                    SubjectDomainMap = order;
                }

                // Keep a local copy of the cache for comparision
                oldCache = cachedResults;

                // Try to re-evaluate the query
                newCache = ReRunQueryCore();
            }

            // Announce refreshed results from query re-evaluation
            if (newCache != null)
            {
                // Results present before but missing now are announced as removed, tagged with the
                // new cache ID so the staleness check in EnableActivity accepts them.
                if(oldCache != null)
                {
                    var removed = oldCache.Except(newCache);
                    EnableActivity(removed, newCache.UnregisterGroup);
                }
                // Every current result is announced as refreshed, not only the new ones.
                DisconnectForm(newCache, newCache.UnregisterGroup);
            }
            else if (oldCache != null)
                EnableActivity(oldCache, oldCache.UnregisterGroup);

            return true;
        }

        /// <summary>
        /// Evaluates the session query.
        /// </summary>
        protected override bool DisposeMenuItem()
        {
            DeviceEventArgsServerLayout frameImageServerLayout;
            lock (syncRoot)
            {
                // A failed order leaves the existing cache and order untouched and returns false.
                frameImageServerLayout = OrderCondition(InputSubjects);
                if (frameImageServerLayout == null)
                    return false;

                if (QuerySessionMaintainer == null)
                    QuerySessionMaintainer = new ResourceLayoutServerLayout(this);

                // Clearing the cache with the new order makes the next AttachImage read evaluate
                // against it.
                cachedResults = null;
                SubjectDomainMap = frameImageServerLayout;
            }
            return true;
        }

        /// <summary>
        /// Derives the into into article that is relevant to <paramref name="queryServerLayout"/>.
        /// </summary>
        protected StreamEventArgsServerLayout FreeView(DeviceEventArgsServerLayout queryServerLayout, IoStyle ioStyle)
        {
            // Falls back to a default derived only from the IO style when no match exists in the
            // context's packages.
            return StreamEventArgsServerLayout.CloseActivity(
                queryServerLayout.QuoteReference,
                Context.AddPackage) ?? StreamEventArgsServerLayout.GenerateContext(ioStyle);
        }

        /// <summary>
        /// Informs all registered observer that the query has been refreshed
        /// and now contains new results.
        /// </summary>
        internal bool DisconnectForm(IEnumerable<RoutingQueryResult> queryResults, ulong cacheId)
        {
            if (Context == null)
                return false;

            // Materialised once so the sequence is enumerated a single time, for both the count
            // and the event payload.
            RoutingQueryResult[] results = queryResults.ToArray();
            CleanAssistant.TraceEvent(TraceEventType.Information, 0, "QuerySession.AnnounceRefreshedResults(count: {0})",
                results.Length);

            // An empty set is never announced; subscribers only see non-empty refreshes.
            if (results.Length == 0)
            {
                CleanAssistant.TraceEvent(TraceEventType.Information, 0,
                    "QuerySession.AnnounceRefreshedResults(count: {0}): aborting session is not configured",
                    results.Length);
                return false;
            }
            lock (syncRoot)
            {
                if (SubjectDomainMap == null)
                    return false;

                // A cache ID that no longer matches means the results came from an older
                // evaluation, so they are dropped instead of announced.
                if (cachedResults == null || cachedResults.UnregisterGroup != cacheId)
                {
                    CleanAssistant.TraceEvent(TraceEventType.Information, 0,
                        "QuerySession.AnnounceRefreshedResults(count: {0}): aborting because provided cache ID is stale",
                        results.Length);
                    return false;
                }
            }

            // Raised outside the lock so handlers may call back into the session.
            OnResultsRefreshed(new ProjectLayoutServerLayout(results));
            return true;
        }

        /// <summary>
        /// Informs all registered observer that the query has been refreshed
        /// and old results are no longer present.
        /// </summary>
        internal bool EnableActivity(IEnumerable<RoutingQueryResult> queryResults, ulong cacheId)
        {
            // The sequence is materialised before the Context check, so it is enumerated even when
            // the call returns false.
            RoutingQueryResult[] results = queryResults.ToArray();
            if (Context == null)
                return false;

            CleanAssistant.TraceEvent(TraceEventType.Information, 0, "QuerySession.AnnounceRemovedResults(count: {0})",
                results.Length);

            if (results.Length == 0)
            {
                return false;
            }

            lock (syncRoot)
            {
                if (SubjectDomainMap == null)
                {
                    CleanAssistant.TraceEvent(TraceEventType.Information, 0,
                        "QuerySession.AnnounceRemovedResults(count: {0}): aborting because session is not configured",
                        results.Length);
                    return false;
                }

                if (cachedResults != null && cachedResults.UnregisterGroup != cacheId)
                {
                    CleanAssistant.TraceEvent(TraceEventType.Information, 0,
                        "QuerySession.AnnounceRemovedResults(count: {0}): aborting because provided cache ID is stale",
                        results.Length);
                    return false;
                }
            }

            OnResultsRemoved(new ProjectLayoutServerLayout(results));
            return true;
        }

        protected bool CopyMethod(Route route)
        {
            // Only routes whose layer is among the context's flags concern this session.
            return Context.AllocatePage.HasBitFlag(route.Layer);
        }

        internal virtual void DisableRegistry(Route route)
        {
            if (Context == null || !CopyMethod(route))
                return;

            // Read once into a local so a concurrent reset cannot swap the cache between the null
            // check and its use.
            var cache = cachedResults;
            if (cache == null)
                return;
            // Results affected by the removed route are reported through the refreshed event, not
            // the removed one.
            List<RoutingQueryResult> removed = cache.AllocateNetwork(route).Distinct().ToList();
            if (removed.Count > 0)
                DisconnectForm(removed.Distinct(), cache.UnregisterGroup);
        }

        internal virtual void CheckDialog(Route route)
        {
            if (Context == null || !CopyMethod(route))
                return;

            var cache = cachedResults;
            if (cache == null)
                return;
            List<RoutingQueryResult> changed = cache.DeleteDisk(route).Distinct().ToList();
            if (changed.Count > 0)
                DisconnectForm(changed.Distinct(), cache.UnregisterGroup);
        }
        public event EventHandler<ProjectLayoutServerLayout> syncObjectEnabledAndsyncObjectCache;
        
        private void OnResultsRefreshed(ProjectLayoutServerLayout e)
        {
        
            // Copying the delegate first avoids a race with unsubscription between the null check
            // and the call.
            EventHandler<ProjectLayoutServerLayout> handler = syncObjectEnabledAndsyncObjectCache;
            if (handler != null)
                handler(this, e);
        }
        public event EventHandler<ProjectLayoutServerLayout> lineIDAndsyncObjectCache;
        private void OnResultsRemoved(ProjectLayoutServerLayout e)
        {
        
            EventHandler<ProjectLayoutServerLayout> handler = lineIDAndsyncObjectCache;
            if (handler != null)
                handler(this, e);
        }
                /// <summary>
        /// Closes the session and cleans up resources.
        /// </summary>
        private void CloseMaintainer()
        {
            if (QuerySessionMaintainer != null)
            {
                // Disposed and nulled so a repeated close, or a later re-run that recreates it,
                // sees a consistent state.
                QuerySessionMaintainer.Dispose();
                QuerySessionMaintainer = null;
            }
        }

        protected override void ConnectProject(bool disposing)
        {
            try
            {
                // Clearing both events on dispose releases subscribers so the session does not
                // keep them alive.
                if (disposing)
                {
                    TestDomain();
                    cachedResults = null;
                    this.syncObjectEnabledAndsyncObjectCache = null;
                    this.lineIDAndsyncObjectCache = null;
                }
            }
            finally
            {
                // The base disposal runs even if local clean-up throws.
                base.ConnectProject(disposing);
            }
        }

        protected abstract NodeServerLayout DisconnectTreeNode(DeviceEventArgsServerLayout queryServerLayout, IoStyle ioStyle);
    }
}
