/*
 * Listens for domain and route events from the routing context, buffers them in two batchers and
 * forwards each flushed batch to the session through a small set of editor objects. The
 * constructor builds the editor lists and batchers and then subscribes; event handlers only
 * enqueue, and the real work happens when a batcher invokes ProcessBatch. ProcessBatch splits the
 * batch into runs of equal runtime type and hands each run to the first editor in the list whose
 * ExtractControl accepts that type. Dispose tears down the batchers before unsubscribing, so late
 * events are dropped rather than queued.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Forwards domain name changes from a batch to the session.
    /// </summary>
    sealed class DomainNameChangedQueryEditor : OutlineDesignerDatabaseEditor
    {
        #region Methods

        public override bool EnableQueue(IEnumerable<object> items, QuerySession session)
        {
            // OfType keeps only the name-change arguments, although ProcessBatch already passes a
            // run of that single type.
            session.AllocateConnectionAndExtractControl(items.OfType<NameChangedEventArgs<Address>>());
            // Returning false never marks the batch as handled, so later runs in the same batch
            // still reach editors whose RegisterTreeNode is true.
            return false;
        }

        /// <summary>
        /// Exact type equality, so a subclass of the argument type is not claimed by this editor.
        /// </summary>
        public override bool ExtractControl(System.Type eventType) => eventType == typeof(NameChangedEventArgs<Address>);

        #endregion
        #region Properties

        public override bool RegisterTreeNode => true;

        #endregion
    }

    /// <summary>
    /// Forwards domain network status changes from a batch to the session; it also returns false,
    /// so the batch is never marked handled.
    /// </summary>
    sealed class DomainNetworkStatusQueryEditor : OutlineDesignerDatabaseEditor
    {
        #region Methods

        public override bool EnableQueue(IEnumerable<object> items, QuerySession session)
        {
            session.ProcessWindowAndExtractControl(items.OfType<NetworkStatusEventArgs<Address>>());
            return false;
        }

        public override bool ExtractControl(System.Type eventType) => eventType == typeof(NetworkStatusEventArgs<Address>);

        #endregion
        #region Properties

        public override bool RegisterTreeNode => true;

        #endregion
    }

    /// <summary>
    /// Owns the event subscriptions and the two batchers for one QuerySession and routes each
    /// flushed batch to the matching editor list.
    /// </summary>
    sealed class ProcessSetDatabaseEditor : DisposableObject
    {
        #region Fields

        /// <summary>
        /// Not readonly because Dispose sets these to null, which turns the handlers' AddData calls
        /// into no-ops.
        /// </summary>
        Batcher<object> domainBatcher;
        Batcher<object> routeBatcher;
        readonly List<OutlineDesignerDatabaseEditor> domainEditors;
        readonly List<OutlineDesignerDatabaseEditor> routeEditors;

        #endregion

        public ProcessSetDatabaseEditor(QuerySession session)
        {
            Session = session;
            // List order matters: ProcessBatch uses Find, so when two editors accept the same
            // type, the earlier one wins.
            domainEditors = new List<OutlineDesignerDatabaseEditor> { (OutlineDesignerDatabaseEditor)new DomainNameChangedQueryEditor(), new DomainNetworkStatusQueryEditor(), new ActivatorEditorDatabaseEditor() };
            routeEditors = new List<OutlineDesignerDatabaseEditor> { (OutlineDesignerDatabaseEditor)new ViewTokenDatabaseEditor(), new ResourceTreeDatabaseEditor() };
            // Each batcher collects items from AddData and later calls its callback with the
            // accumulated items as an array.
            domainBatcher = new Batcher<object>("QuerySessionMaintainer.Domains", (TraceSource)null, batch => ProcessDomainBatch(batch), 1000);
            routeBatcher = new Batcher<object>("QuerySessionMaintainer.Routes", (TraceSource)null, batch => ProcessRouteBatch(batch), 50);
            // With no session or no routing context, nothing is subscribed and the batchers never
            // receive data.
            RegisterEvents(Session?.Context);
        }

        #region Properties

        public QuerySession Session { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Registers query session maintainer events.
        /// </summary>
        /// <param name="sessionContext">Session context instance.</param>
        void RegisterEvents(ISessionContext sessionContext)
        {
            IRoutingContext context = sessionContext?.RoutingContext;
            // Without a routing context there is nothing to subscribe to; UnregisterEvents makes
            // the same check so the two stay symmetric.
            if (context == null)
            {
                return;
            }
            DomainsManager domainsManager = context.NetManager.Domains;
            domainsManager.DomainRegistered += OnDomainRegistered;
            domainsManager.DomainUnregistered += OnDomainUnregistered;
            domainsManager.DomainNetworkStatusChanged += OnDomainNetworkStatusChanged;
            domainsManager.DomainNameChanged += OnDomainNameChanged;
            domainsManager.DomainLayersChanged += OnDomainLayersChanged;
            domainsManager.DomainGroupChanged += OnDomainGroupChanged;
            RoutingServer routingServer = context.RoutingServer;
            routingServer.RouteMade += OnRouteMade;
            routingServer.RouteUnmade += OnRouteUnmade;
        }

        ///  <summary>
        /// Unregister query session maintainer events.
        ///  </summary>
        /// <param name="sessionContext">Session context.</param>
        void UnregisterEvents(ISessionContext sessionContext)
        {
            IRoutingContext context = sessionContext?.RoutingContext;
            if (context == null)
            {
                return;
            }
            DomainsManager domainsManager = context.NetManager.Domains;
            domainsManager.DomainRegistered -= OnDomainRegistered;
            domainsManager.DomainUnregistered -= OnDomainUnregistered;
            domainsManager.DomainNetworkStatusChanged -= OnDomainNetworkStatusChanged;
            domainsManager.DomainNameChanged -= OnDomainNameChanged;
            domainsManager.DomainLayersChanged -= OnDomainLayersChanged;
            domainsManager.DomainGroupChanged -= OnDomainGroupChanged;
            RoutingServer routingServer = context.RoutingServer;
            routingServer.RouteMade -= OnRouteMade;
            routingServer.RouteUnmade -= OnRouteUnmade;
        }
        #region Domain Events

        /// <summary>
        /// Registration-type events queue only a RefreshEventType marker, so a batch may hold
        /// several identical markers that ProcessBatch treats as one run.
        /// </summary>
        void OnDomainRegistered(object sender, RegistrationEventArgs<Address> registrationEventArgs) => domainBatcher?.AddData(ActivatorEditorDatabaseEditor.RefreshEventType.DomainRegistered);

        void OnDomainUnregistered(object sender, RegistrationEventArgs<Address> registrationEventArgs) => domainBatcher?.AddData(ActivatorEditorDatabaseEditor.RefreshEventType.DomainUnregistered);

        /// <summary>
        /// Network status and name changes queue the event arguments themselves, because their
        /// editors need the per-domain data.
        /// </summary>
        void OnDomainNetworkStatusChanged(object sender, NetworkStatusEventArgs<Address> networkStatusEventArgs) => domainBatcher?.AddData(networkStatusEventArgs);

        void OnDomainNameChanged(object sender, NameChangedEventArgs<Address> e) => domainBatcher?.AddData(e);

        void OnDomainLayersChanged(object sender, LayersEventArgs<Address> layersEventArgs) => domainBatcher?.AddData(ActivatorEditorDatabaseEditor.RefreshEventType.DomainLayersChanged);

        void OnDomainGroupChanged(object sender, DomainGroupingEventArgs e) => domainBatcher?.AddData(ActivatorEditorDatabaseEditor.RefreshEventType.DomainGroupChanged);

        #endregion
        #region RoutingServer Events

        /// <summary>
        /// Made and unmade routes are wrapped in different nested types, so ProcessBatch's type
        /// matching sends each to its own route editor.
        /// </summary>
        void OnRouteMade(object sender, RouteEventArgs routeEventArgs) => routeBatcher?.AddData(new ViewTokenDatabaseEditor.TreeNodeSiteDatabaseEditor(routeEventArgs.Route));

        void OnRouteUnmade(object sender, RouteEventArgs routeEventArgs) => routeBatcher?.AddData(new ResourceTreeDatabaseEditor.AssemblyEditorDatabaseEditor(routeEventArgs.Route));

        #endregion
        void ProcessBatch(object[] items, List<OutlineDesignerDatabaseEditor> editors)
        {
            QuerySession querySession = Session;
            // Batches are dropped entirely when the session is gone or its
            // ConnectPaneAndExtractControl flag is false.
            if (querySession is null || !querySession.ConnectPaneAndExtractControl)
            {
                return;
            }
            bool handled = false;
            // Groups adjacent items of the same runtime type; for example, types [A, A, B, A] give
            // the runs [0,2), [2,3) and [3,4), so A is dispatched twice rather than merged.
            for (int i = 0, j; i < items.Length; i = j)
            {
                var typeMatcher = new TypeMatcher { type = items[i].GetType() };
                for (j = i + 1; j < items.Length && items[j].GetType() == typeMatcher.type; j++)
                {
                    // The empty body is intentional: the loop only advances j to the end of the
                    // current run.
                    ;
                }
                // A run whose type no editor accepts is skipped silently.
                OutlineDesignerDatabaseEditor queryEditor = editors.Find(typeMatcher.Matches);
                // Once any editor returns true, later runs go only to editors whose
                // RegisterTreeNode is false; before that, every matched editor runs.
                if (queryEditor != null && (!handled || !queryEditor.RegisterTreeNode))
                {
                    // ArraySegment passes the run items[i..j-1] as a view over the batch array,
                    // without copying it.
                    handled |= queryEditor.EnableQueue(new ArraySegment<object>(items, i, j - i), querySession);
                }
            }
        }

        /// <summary>
        /// Captures the run's type so that an instance method can serve as the predicate for
        /// List.Find.
        /// </summary>
        sealed class TypeMatcher
        {
            #region Fields

            public System.Type type;

            #endregion
            #region Methods

            internal bool Matches(OutlineDesignerDatabaseEditor queryEditor) => queryEditor.ExtractControl(type);

            #endregion
        }

        #endregion
        #region Overrides

        protected override void Dispose(bool canDisposeManagedResources)
        {
            try
            {
                // Only managed disposal releases the batchers; nulling them stops the handlers
                // from queueing into disposed objects.
                if (canDisposeManagedResources)
                {
                    if (domainBatcher != null)
                    {
                        domainBatcher.Dispose();
                        domainBatcher = null;
                    }
                    if (routeBatcher != null)
                    {
                        routeBatcher.Dispose();
                        routeBatcher = null;
                    }
                }
                // Unsubscribing runs whatever the flag is and uses the session before it is
                // cleared, because it needs the session context to reach the event sources.
                UnregisterEvents(Session?.Context);
                Session = null;
            }
            finally
            {
                // The finally block makes sure base disposal runs even if unsubscribing throws.
                base.Dispose(canDisposeManagedResources);
            }
        }

        /// <summary>
        ///     Processes a batch of domain events.
        /// </summary>
        /// <param name="items">Batch data.</param>
        void ProcessDomainBatch(object[] items) => ProcessBatch(items, domainEditors);

        /// <summary>
        ///     Processes a batch of route events.
        /// </summary>
        /// <param name="items">Batch data.</param>
        void ProcessRouteBatch(object[] items) => ProcessBatch(items, routeEditors);

        #endregion
    }

    /// <summary>
    /// The contract for a batch editor: ExtractControl claims an event type, EnableQueue consumes a
    /// run of that type and reports whether the batch is handled, and RegisterTreeNode set to true
    /// makes the editor skip runs after the batch is handled.
    /// </summary>
    abstract class OutlineDesignerDatabaseEditor
    {
        #region Public Methods

        public abstract bool EnableQueue(IEnumerable<object> items, QuerySession session);

        public abstract bool ExtractControl(System.Type eventType);

        #endregion
        #region Public Properties

        public abstract bool RegisterTreeNode { get; }

        #endregion
    }

    /// <summary>
    /// Holds a process-wide flag; both accessors lock on syncRoot, so reads and writes from
    /// different threads are serialized.
    /// </summary>
    internal static class MenuItemTableDatabaseEditor
    {
        #region Static Fields

        static bool enabled;
        static readonly object syncRoot = new object();

        #endregion

        #region Public methods

        public static bool EnableQueue
        {
            get
            {
                lock (syncRoot)
                {
                    return enabled;
                }
            }

            set
            {
                lock (syncRoot)
                {
                    enabled = value;
                }
            }
        }

        #endregion
    }
}
