/*
 * Query service whose NavigateClient yields RoutingQueryResult items through
 * RegistryTokenServerLayout, one object that is both the sequence and its cursor and tracks its
 * phase in an integer state field. The private helpers build a routable result for a domain,
 * choose a route's source or destination address by the filter's IoStyle, and fetch routes for a
 * domain through OutlineTreeServerLayout.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Routing.Simulators;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor.Domains;
using Component = PRIRORA.SolraLor.Domains.Component;

namespace RoutingEngine.ClientServices
{
    public class DatabaseLoaderServerLayout : NodeServerLayout
    {
        public DatabaseLoaderServerLayout(StreamEventArgsServerLayout nextPropStore) : base(nextPropStore)
        {
        }

        public override IEnumerable<RoutingQueryResult> NavigateClient()
        {
            // State -2 marks a sequence that hasn't been enumerated yet, and wrapperDisposed links
            // it back to this service; nothing is computed until a caller iterates.
            RegistryTokenServerLayout d = new RegistryTokenServerLayout(-2);
            d.wrapperDisposed = this;
            return d;
        }

        private static RoutingQueryResult FormatAssistant(Domain nextPropStore)
        {
            // Null is passed as the second argument, and the result is then marked routable
            // whatever the domain is.
            RoutingQueryResult d = EditorContextServerLayout.LoadPage(nextPropStore, null);
            d.SubjectIsRoutable = true;
            return d;
        }

        private Address ReduceDeployment(Route nextPropStore)
        {
            // Only IoStyle.Destinations selects the destination address; any other filter style
            // yields the route's source address.
            if (Filters.EnableMemory != IoStyle.Destinations)
            {
                return nextPropStore.Source.Address;
            }

            return nextPropStore.Destination.Address;
        }

        private IEnumerable<Route> QuoteDrive(Domain nextPropStore)
        {
            return OutlineTreeServerLayout.DeployIcon(RoutingContext, nextPropStore, Filters.EnableMemory);
        }

        /// <summary>
        /// Identity: returns its argument unchanged.
        /// </summary>
        private static Address RebuildPartition(Address nextPropStore)
        {
            return nextPropStore;
        }

        private sealed class RegistryTokenServerLayout : IEnumerable<RoutingQueryResult>, IEnumerator<RoutingQueryResult>
        {
            private RoutingQueryResult nextPropStore;
            /// <summary>
            /// State: -2 before the first GetEnumerator, 0 once handed out as an enumerator, 1 or 2
            /// while Dispose has cleanup to run, -1 after cleanup.
            /// </summary>
            private int syncObjectCache;
            /// <summary>
            /// Id of the creating thread; only that thread may reuse this object as its first
            /// enumerator.
            /// </summary>
            private int activeManager;
            public DatabaseLoaderServerLayout wrapperDisposed;
            public IEnumerable<RoutingQueryResult> firstName;
            public RoutingQueryResult filterInitialized;
            public IEnumerator<RoutingQueryResult> timerInstance;

            [System.Diagnostics.DebuggerHidden]
            public RegistryTokenServerLayout(int nextPropStore)
            {
                syncObjectCache = nextPropStore;
                activeManager = System.Environment.CurrentManagedThreadId;
            }

            [System.Diagnostics.DebuggerHidden]
            IEnumerator<RoutingQueryResult> IEnumerable<RoutingQueryResult>.GetEnumerator()
            {
                RegistryTokenServerLayout d;
                // The first GetEnumerator on the creating thread reuses this object; any later or
                // cross-thread call gets a fresh copy in state 0, so two loops over the same
                // sequence never share a cursor.
                if (System.Environment.CurrentManagedThreadId == activeManager && syncObjectCache == -2)
                {
                    syncObjectCache = 0;
                    d = this;
                }
                else
                {
                    d = new RegistryTokenServerLayout(0);
                    d.wrapperDisposed = wrapperDisposed;
                }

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
                // Rewinding isn't supported; call GetEnumerator again for a new pass.
                throw new System.NotSupportedException();
            }

            void System.IDisposable.Dispose()
            {
                // Cleanup runs only in states 1 and 2; in -2, 0 or -1 Dispose does nothing, so
                // disposing twice is harmless.
                switch (syncObjectCache)
                {
                    case 1:
                    case 2:
                        try
                        {
                        }
                        finally
                        {
                            SortReference();
                        }

                        break;
                }
            }

            object System.Collections.IEnumerator.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get { return nextPropStore; }
            }

            private void SortReference()
            {
                // Setting -1 first marks the cursor finished before the inner timerInstance
                // enumerator is disposed.
                syncObjectCache = -1;
                if (timerInstance != null)
                {
                    timerInstance.Dispose();
                }
            }
        }
    }
}
