/*
 * Base class for query services that work over one StreamEventArgsServerLayout subject set. The
 * constructor derives filters from the subjects and takes the routing context and its domains
 * manager from Router.CleanAddin. AddDialog uses these to set the routing flags on a
 * RoutingQueryResult by resolving redirects and aliases, looking up existing routes and matching
 * them against the subjects. AllocateNetwork and DeleteDisk return lazy enumerable objects that
 * capture their route and input results, and disposing releases the filters and clears every
 * reference.
 */
using System.Collections.Generic;
using System.Linq;
using Routing.Remote;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Simulators;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using Component = PRIRORA.SolraLor.Domains.Component;

namespace RoutingEngine.ClientServices
{
    public abstract class NodeServerLayout : StubInfoServerLayout
    {
        /// <summary>
        /// Factory signature for creating a service from a subject set and an IoStyle.
        /// </summary>
        public delegate NodeServerLayout CommandQueueServerLayout
            (DeviceEventArgsServerLayout subjectDomains, IoStyle subjectsIoStyle);

        private StreamEventArgsServerLayout messageEnabledAndsyncObjectCache;
        private EmulatorStreamServerLayout firstCategoryAndsyncObjectCache;
        private GroupingMode addressTokenAndsyncObjectCache;
        private TemplateListServerLayout keywordsCountAndsyncObjectCache;
        private DomainsManager windowEnabled;

        protected NodeServerLayout(StreamEventArgsServerLayout nextPropStore)
        {
            // Filters is derived from the subjects before they are stored; both have private
            // setters and change only here and on dispose.
            Filters = BookmarkServiceServerLayout.PrintStub(nextPropStore);
            Subjects = nextPropStore;
            RoutingContext = Router.CleanAddin;
            DomainsManager = RoutingContext.UncheckMethod.Domains;
        }

        public StreamEventArgsServerLayout Subjects
        {
            get { return messageEnabledAndsyncObjectCache; }
            private set { messageEnabledAndsyncObjectCache = value; }
        }

        public EmulatorStreamServerLayout Filters
        {
            get { return firstCategoryAndsyncObjectCache; }
            private set { firstCategoryAndsyncObjectCache = value; }
        }

        public GroupingMode GroupingMode
        {
            get { return addressTokenAndsyncObjectCache; }
            set { addressTokenAndsyncObjectCache = value; }
        }

        protected TemplateListServerLayout RoutingContext
        {
            get { return keywordsCountAndsyncObjectCache; }
            private set { keywordsCountAndsyncObjectCache = value; }
        }

        protected DomainsManager DomainsManager
        {
            get { return windowEnabled; }
            private set { windowEnabled = value; }
        }

        /// <summary>
        /// Looked up through DomainsManager on each access rather than cached.
        /// </summary>
        protected IRedirectsDomains GenerateComponent
        {
            get { return DomainsManager.Redirector; }
        }

        public abstract IEnumerable<RoutingQueryResult> NavigateClient();

        public virtual IEnumerable<RoutingQueryResult> AllocateNetwork
            (Route nextPropStore, IEnumerable<RoutingQueryResult> syncObjectCache)
        {
            // Creates the sequence object in state -2 with the route and input results stored;
            // nothing is enumerated here, so the work runs only when a caller iterates.
            NodeTreeServerLayout d = new NodeTreeServerLayout(-2);
            d.wrapperDisposed = this;
            d.filterInitialized = nextPropStore;
            d.firstKeywords = syncObjectCache;
            return d;
        }

        public virtual IEnumerable<RoutingQueryResult> DeleteDisk
            (Route nextPropStore, IEnumerable<RoutingQueryResult> syncObjectCache)
        {
            // Same deferred setup as AllocateNetwork, using the second enumerable type.
            ComponentLoaderServerLayout d = new ComponentLoaderServerLayout(-2);
            d.wrapperDisposed = this;
            d.filterInitialized = nextPropStore;
            d.firstKeywords = syncObjectCache;
            return d;
        }

        /// <summary>
        /// Returns false, leaving the result untouched, when the result's address has no domain;
        /// otherwise fills the flags through the two-argument overload and returns true.
        /// </summary>
        protected bool AddDialog(RoutingQueryResult nextPropStore)
        {
            Address d = BitmapTreeServerLayout.SearchPartition(nextPropStore);
            Domain e = DomainsManager.GetDomain(d);
            // Casting to object forces a reference null check, bypassing any == operator
            // overloaded on Domain.
            if ((object) e == null)
            {
                return false;
            }

            AddDialog(nextPropStore, e);
            return true;
        }

        /// <summary>
        /// Sets AnyIsRouted, SubjectIsRouted and SubjectIsRoutable. Example: a signal-carrying
        /// domain that is not aliased, whose redirected address has two routed addresses with
        /// neither matched by a subject, and whose own address is not a source and does not
        /// implement ISumsSignals, ends with AnyIsRouted true, SubjectIsRouted false and
        /// SubjectIsRoutable false.
        /// </summary>
        protected void AddDialog(RoutingQueryResult nextPropStore, Domain syncObjectCache)
        {
            var d = syncObjectCache as ICarriesSignals;
            // Domains that don't carry signals, and below those with no redirected domain, get
            // ResetRoutability and no further flags.
            if ((object) d == null)
            {
                nextPropStore.ResetRoutability();
                return;
            }

            var e = GenerateComponent.GetRedirectedDomain(syncObjectCache.Address);
            if ((object) e == null)
            {
                nextPropStore.ResetRoutability();
                return;
            }

            var f = e.Address;
            var g = e.Aliasing;
            // An aliased domain is replaced by the domain behind the alias: for an Io alias, the
            // domain at the address ExitActivator maps it to; for a Component alias, the component
            // itself.
            if (g != Domain.NoAlias)
            {
                Domain h = null;
                Domain i = DomainsManager.GetDomain(g);
                if (i is Io)
                {
                    h = RoutingContext.UncheckMethod.Domains.GetDomain(
                        AddinEditorServerLayout.ExitActivator(RoutingContext, i.Address));
                }
                else if (i is Component)
                {
                    h = i;
                }

                if ((object) h == null)
                {
                    // No usable alias target: the method returns with every flag left as it was,
                    // not reset.
                    return;
                }

                f = h.Address;
            }

            // Existing routes are looked up for the resolved address f, which is the redirected or
            // alias address and not necessarily the domain's own.
            AuthenticatedAddress[] j = RoutingContext.ExitActivator.UncheckAddin(f);
            int k = j.Length;
            if (k > 0)
            {
                nextPropStore.AnyIsRouted = true;
                IEnumerable<Address> d1 = j.Select(OpenProject);
                // True when any routed address matches a subject entry through InsertContext; a
                // match marks the subject routed and not routable, and ends the method.
                bool l = d1.Any(InsertContext);
                nextPropStore.SubjectIsRouted = l;
                if (l)
                {
                    nextPropStore.SubjectIsRoutable = false;
                    return;
                }
            }
            else
            {
                nextPropStore.AnyIsRouted = false;
                nextPropStore.SubjectIsRouted = false;
            }

            // Without a subject match, routability depends only on the original domain: routable
            // if its address IsSource, otherwise only if it implements ISumsSignals.
            if (syncObjectCache.Address.IsSource)
            {
                nextPropStore.SubjectIsRoutable = true;
                return;
            }

            var e1 = syncObjectCache as ISumsSignals;
            if ((object) e1 == null)
            {
                nextPropStore.SubjectIsRoutable = false;
                return;
            }

            nextPropStore.SubjectIsRoutable = true;
        }

        /// <summary>
        /// Managed state is released only when disposing is true, and the finally makes the base
        /// cleanup run even if Filters.Dispose throws; afterwards every reference-backed member is
        /// null.
        /// </summary>
        protected override void ConnectProject(bool nextPropStore)
        {
            try
            {
                if (nextPropStore)
                {
                    Filters.Dispose();
                    Subjects = null;
                    RoutingContext = null;
                    DomainsManager = null;
                }
            }
            finally
            {
                base.ConnectProject(nextPropStore);
            }
        }

        private static Address OpenProject(AuthenticatedAddress nextPropStore)
        {
            return nextPropStore.Address;
        }

        /// <summary>
        /// Tests the address against every entry of the subjects' OrderActivator; a holder object
        /// carries the address into the predicate.
        /// </summary>
        private bool InsertContext(Address nextPropStore)
        {
            AssistantProviderServerLayout d = new AssistantProviderServerLayout();
            d.nextPropStore = nextPropStore;
            return Subjects.OrderActivator.Any(d.LoadPage);
        }

        /// <summary>
        /// Sequence and cursor in one object, with the same state scheme as
        /// RegistryTokenServerLayout: -2 before the first GetEnumerator, 0 once handed out, cleanup
        /// only in states 1 and 2, and -1 afterward.
        /// </summary>
        private sealed class NodeTreeServerLayout : IEnumerable<RoutingQueryResult>, IEnumerator<RoutingQueryResult>
        {
            private RoutingQueryResult nextPropStore;
            private int syncObjectCache;
            private int activeManager;
            public NodeServerLayout wrapperDisposed;
            public Route firstName;
            /// <summary>
            /// Route and results as given to AllocateNetwork; GetEnumerator copies them into
            /// firstName and timerInstance of the enumerator it returns, so every pass starts from
            /// the original arguments.
            /// </summary>
            public Route filterInitialized;
            public IEnumerable<RoutingQueryResult> timerInstance;
            public IEnumerable<RoutingQueryResult> firstKeywords;
            public bool outputLength;
            public RoutingQueryResult handlerDisposed;
            public IEnumerator<RoutingQueryResult> lastUri;

            [System.Diagnostics.DebuggerHidden]
            public NodeTreeServerLayout(int nextPropStore)
            {
                syncObjectCache = nextPropStore;
                activeManager = System.Environment.CurrentManagedThreadId;
            }

            [System.Diagnostics.DebuggerHidden]
            IEnumerator<RoutingQueryResult> IEnumerable<RoutingQueryResult>.GetEnumerator()
            {
                NodeTreeServerLayout d;
                // Only the creating thread's first call reuses this object; every other call gets
                // a fresh copy, so repeated or concurrent loops have separate cursors.
                if (System.Environment.CurrentManagedThreadId == activeManager && syncObjectCache == -2)
                {
                    syncObjectCache = 0;
                    d = this;
                }
                else
                {
                    d = new NodeTreeServerLayout(0);
                    d.wrapperDisposed = wrapperDisposed;
                }

                d.firstName = filterInitialized;
                d.timerInstance = firstKeywords;
                return d;
            }

            [System.Diagnostics.DebuggerHidden]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<RoutingQueryResult>) this).GetEnumerator();
            }

            RoutingQueryResult IEnumerator<RoutingQueryResult>.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get { return nextPropStore; }
            }

            [System.Diagnostics.DebuggerHidden]
            void System.Collections.IEnumerator.Reset()
            {
                // No rewinding; a new pass needs a new GetEnumerator call.
                throw new System.NotSupportedException();
            }

            void System.IDisposable.Dispose()
            {
                // Disposing in any state other than 1 or 2 is a no-op, which makes repeated
                // Dispose calls harmless.
                switch (syncObjectCache)
                {
                    case 1:
                    case 2:
                        try
                        {
                        }
                        finally
                        {
                            CheckMenuItem();
                        }

                        break;
                }
            }

            object System.Collections.IEnumerator.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get { return nextPropStore; }
            }

            private void CheckMenuItem()
            {
                // Marks the cursor finished before disposing the inner lastUri enumerator, if one
                // was opened.
                syncObjectCache = -1;
                if (lastUri != null)
                {
                    lastUri.Dispose();
                }
            }
        }

        /// <summary>
        /// Counterpart of NodeTreeServerLayout for DeleteDisk, with handlerDisposed as the inner
        /// enumerator disposed on cleanup.
        /// </summary>
        private sealed class ComponentLoaderServerLayout : IEnumerable<RoutingQueryResult>, IEnumerator<RoutingQueryResult>
        {
            private RoutingQueryResult nextPropStore;
            private int syncObjectCache;
            private int activeManager;
            public NodeServerLayout wrapperDisposed;
            public Route firstName;
            public Route filterInitialized;
            public IEnumerable<RoutingQueryResult> timerInstance;
            public IEnumerable<RoutingQueryResult> firstKeywords;
            public RoutingQueryResult outputLength;
            public IEnumerator<RoutingQueryResult> handlerDisposed;

            [System.Diagnostics.DebuggerHidden]
            public ComponentLoaderServerLayout(int nextPropStore)
            {
                syncObjectCache = nextPropStore;
                activeManager = System.Environment.CurrentManagedThreadId;
            }

            [System.Diagnostics.DebuggerHidden]
            IEnumerator<RoutingQueryResult> IEnumerable<RoutingQueryResult>.GetEnumerator()
            {
                ComponentLoaderServerLayout d;
                if (System.Environment.CurrentManagedThreadId == activeManager && syncObjectCache == -2)
                {
                    syncObjectCache = 0;
                    d = this;
                }
                else
                {
                    d = new ComponentLoaderServerLayout(0);
                    d.wrapperDisposed = wrapperDisposed;
                }

                // Copies the creation arguments into the returned enumerator, as
                // NodeTreeServerLayout does.
                d.firstName = filterInitialized;
                d.timerInstance = firstKeywords;
                return d;
            }

            [System.Diagnostics.DebuggerHidden]
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<RoutingQueryResult>) this).GetEnumerator();
            }

            RoutingQueryResult IEnumerator<RoutingQueryResult>.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get { return nextPropStore; }
            }

            [System.Diagnostics.DebuggerHidden]
            void System.Collections.IEnumerator.Reset()
            {
                throw new System.NotSupportedException();
            }

            void System.IDisposable.Dispose()
            {
                // Cleanup runs only in states 1 and 2, so Dispose does nothing before enumeration
                // or after finishing.
                switch (syncObjectCache)
                {
                    case 1:
                    case 2:
                        try
                        {
                        }
                        finally
                        {
                            InsertSymbol();
                        }

                        break;
                }
            }

            object System.Collections.IEnumerator.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get { return nextPropStore; }
            }

            private void InsertSymbol()
            {
                syncObjectCache = -1;
                if (handlerDisposed != null)
                {
                    handlerDisposed.Dispose();
                }
            }
        }

        /// <summary>
        /// Holds one routed address so that LoadPage can serve as a predicate over subject
        /// addresses.
        /// </summary>
        private sealed class AssistantProviderServerLayout
        {
            public Address nextPropStore;

            public bool LoadPage(Address nextPropStore)
            {
                // EqualsOrNests is called on the argument with the stored address, so for a
                // subject entry s and routed address r this evaluates s.EqualsOrNests(r).
                return nextPropStore.EqualsOrNests(this.nextPropStore);
            }
        }
    }
}
