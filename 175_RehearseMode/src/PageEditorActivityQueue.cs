namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.RehearseMode;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Establishes routes between pairs of IOs.
    /// </summary>
    internal sealed class PageEditorActivityQueue : IDisposable
    {
        /// <summary>
        /// Every router built by this class uses this limit, so changing it changes make,
        /// clear-destinations and destroy alike.
        /// </summary>
        private const Layers MessageSizeLimits = Layers.Layer2;

        /// <summary>
        /// Indicates whether Dispose has been called.
        /// </summary>
        private volatile bool disposed;

        /// <summary>
        /// The object that can instantiate IOs.
        /// </summary>
        private IProvidesRecorderIO ioProvider;

        /// <summary>
        /// Sync lock.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// The DSP-IO routes.
        /// </summary>
        private Dictionary<MenuItemQueueActivityQueue, int> routings = Index(emptyRoutings);

        /// <summary>
        /// The routing behaviour applied to all instantiated DSP-PairedIOs.
        /// </summary>
        private static readonly RoutingBehaviour routingBehaviour = new RoutingBehaviour(FailurePolicy.Iteration, ReplaceMode.ReplaceRoutes, true);

        /// <summary>
        /// The empty collection of DSP-PairedIOs.
        /// </summary>
        private static readonly MenuItemQueueActivityQueue[] emptyRoutings = new MenuItemQueueActivityQueue[0];

        /// <summary>
        /// Initializes a new instance of PageEditorActivityQueue.
        /// </summary>
        /// <param name="ioProvider">
        /// The object that can instantiate DSP-IOs.
        /// Not null.
        /// </param>
        public PageEditorActivityQueue(IProvidesRecorderIO ioProvider)
        {
            PriroraAssert.Assert(ioProvider != null, "ioProvider is null.");
            this.ioProvider = ioProvider;
        }

        /// <summary>
        /// Gets and sets the DSP-PairedIOs to use.
        /// </summary>
        public MenuItemQueueActivityQueue[] ClosePartition
        {
            get
            {
                lock (syncLock)
                {
                    // Ordering by the stored index returns the pairs in the order they were last
                    // assigned, since Index numbers them 0, 1, 2… by position; dictionary
                    // enumeration order alone would not promise that.
                    return routings.OrderBy(r => r.Value).Select(r => r.Key).ToArray();
                }
            }

            set
            {
                PriroraAssert.Assert(value != null, "value is null.");
                PriroraAssert.Assert(PriroraAssert.ForAll(value, rs => rs != null), "PriroraAssert.ForAll(value, rs => rs != null) not valid.");
                lock (syncLock)
                {
                    ThrowIfDisposed();
                    // Clearing first unsubscribes every old pair, so a pair present in both old
                    // and new arrays ends up with exactly one handler rather than two.
                    ClearRoutings();
                    ProcessRoutings(value);
                }
            }
        }

        /// <summary>
        /// Establishes sources and destinations according to the configuration.  
        /// </summary>
        public void IncreasePlugin()
        {
            // This loop, like those in ClearView, ClearStore and CloneView, reads routings without
            // taking syncLock, so it can run alongside the setter replacing the dictionary.
            foreach (var routing in routings)
            {
                // The dictionary value is the pair's position in the assigned array and is used as
                // the IO index.
                MakeRoute(routing.Value, routing.Key.PathSendReturnComponentPair);
            }
        }

        /// <summary>
        /// Clears the destinations of all routes.
        /// </summary>
        public void ClearView()
        {
            foreach (var routing in routings)
            {
                ClearRouteDestinations(routing.Value, routing.Key.PathSendReturnComponentPair);
            }
        }

        /// <summary>
        /// Destroys all routes.
        /// </summary>
        public void ClearStore()
        {
            foreach (var routing in routings)
            {
                DestroyRoute(routing.Value, routing.Key.PathSendReturnComponentPair);
            }
        }

        /// <summary>
        /// Duplicates the current dsp IO routings in terms of key and peer pair IOs.
        /// </summary>
        /// <returns>Tuple list of the existing route key and peer pair IO for a component instance.</returns>
        public Tuple<PairedIO, PairedIO>[] CloneView()
        {
            List<Tuple<PairedIO, PairedIO>> retList = new List<Tuple<PairedIO, PairedIO>>();
            foreach (var tempRoute in routings)
            {
                MenuItemQueueActivityQueue dspPairedIO = tempRoute.Key;
                int dspIOHandle = tempRoute.Value;
                // GetIO can return null, so a tuple may hold a null first item for a pair whose IO
                // is not found.
                retList.Add(new Tuple<PairedIO, PairedIO>(GetIO(dspIOHandle), dspPairedIO.PathSendReturnComponentPair));
            }
            return retList.ToArray();
        }

        /// <summary>
        /// Updates the routing and subscription information.
        /// </summary>
        /// <param name="newRoutings">
        /// The routing information to use.
        /// Not null.
        /// </param>
        private void ProcessRoutings(MenuItemQueueActivityQueue[] newRoutings)
        {
            PriroraAssert.Assert(newRoutings != null, "value is null.");
            PriroraAssert.Assert(PriroraAssert.ForAll(newRoutings, v => v != null), "PriroraAssert.ForAll(value, v => v != null) not valid.");
            // Index uses ToDictionary, which throws on a duplicate key; an array holding the same
            // pair twice fails here after the old routings were already cleared.
            routings = Index(newRoutings);
            // subscribe to change events
            foreach (var tempRoute in routings)
            {
                tempRoute.Key.nextReason += OnPathIOChanged;
            }
        }

        /// <summary>
        /// Cancels subscriptions to change events and empties the routings.
        /// </summary>
        private void ClearRoutings()
        {
            // unsubscribe from change events
            foreach (var tempRoute in routings)
            {
                tempRoute.Key.nextReason -= OnPathIOChanged;
            }
            // Emptying instead of setting null keeps the getter and the loops usable after
            // Dispose.
            routings = Index(emptyRoutings);
        }
        
        /// <summary>
        /// Creates a route to the specified IO.
        /// </summary>
        /// <param name="index">
        /// The internal index of the IO for which to create a route.
        /// </param>
        /// <param name="peer">
        /// The peer io object with which requests are made.
        /// Not null.
        /// </param>
        private void MakeRoute(int index, PairedIO peer)
        {
            // Ignore if peer is null.
            if (peer == null)
            {
                return;
            }
            PairedIO io = GetIO(index);
            // Ignore if io is null.
            if (io == null)
            {
                return;
            }
            // A new router is built and disposed for every operation, so no router state survives
            // between calls.
            using (PairedIOPathRouter router = new PairedIOPathRouter(io, peer, MessageSizeLimits, routingBehaviour, RehearsalEnvironment.Trace))
            {
                router.MakeRoutes();
            }
        }

        /// <summary>
        /// Clears the destinations of the route to the IO.
        /// </summary>
        /// <param name="index">
        /// The internal index of the IO.
        /// </param>
        /// <param name="peer">
        /// The peer io object.
        /// </param>
        private void ClearRouteDestinations(int index, PairedIO peer)
        {
            PairedIO io = GetIO(index);
            // Ignore if io is null.
            if (io == null)
            {
                return;
            }
            using (PairedIOPathRouter router = new PairedIOPathRouter(io, peer, MessageSizeLimits, routingBehaviour, RehearsalEnvironment.Trace))
            {
                router.ClearDestinations();
            }
        }
        
        /// <summary>
        /// Destroys the route to the IO.
        /// </summary>
        /// <param name="index">
        /// The internal index of the IO for which to destroy the route.
        /// </param>
        /// <param name="peer">
        /// The peer io object that should no longer be used.
        /// </param>
        private void DestroyRoute(int index, PairedIO peer)
        {
            PairedIO io = GetIO(index);
            // Ignore if io is null.
            if (io == null)
            {
                return;
            }
            using (PairedIOPathRouter router = new PairedIOPathRouter(io, peer, MessageSizeLimits, routingBehaviour, RehearsalEnvironment.Trace))
            {
                router.ClearAll();
            }
        }
        
        /// <summary>
        /// Instantiates the IO corresponding to the specified index.
        /// </summary>
        /// <param name="index">
        /// The internal index of the IO to instantiate.
        /// </param>
        /// <returns>
        /// The instantiated IO.
        /// </returns>
        private PairedIO GetIO(int index)
        {
            // Reading the field once into a local means a concurrent Dispose nulling it cannot
            // cause a null dereference between the check and the call.
            IProvidesRecorderIO provider = ioProvider;
            if (provider == null)
            {
                // GetIO throws once disposed, so MakeRoute, ClearView and ClearStore throw after
                // Dispose only if routings still has entries; since Dispose empties it, they
                // normally do nothing.
                throw new ObjectDisposedException($"{typeof(PageEditorActivityQueue)} has been disposed");
            }
            // The int index is narrowed to ushort; positions above 65535 wrap around.
            return DatabaseInvokerActivityQueue.FindStore(provider, (ushort)index);
        }

        /// <summary>
        /// Called when a DSP-PairedIO reports a change.
        /// </summary>
        /// <param name="sender">
        /// Can cast to MenuItemQueueActivityQueue.
        /// </param>
        /// <param name="e">
        /// Not null.
        /// </param>
        private void OnPathIOChanged(object sender, PathIOChangeEventArgs e)
        {
            // The volatile flag lets late events from pairs still firing during Dispose return
            // without waiting for the lock.
            if (disposed)
            {
                return;
            }
            MenuItemQueueActivityQueue dspPairedIO = (MenuItemQueueActivityQueue)sender;
            lock (syncLock)
            {
                // The looked-up index is not used further; a sender not in routings leaves index
                // at 0.
                routings.TryGetValue(dspPairedIO, out int index);
            }
        }

        /// <summary>
        /// Throws an exception if Dispose has been called.
        /// </summary>
        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(PageEditorActivityQueue).ToString());
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Releases the routings and the IO provider.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases resources used by this instance.
        /// </summary>
        /// <param name="disposing">
        /// True to release managed resources, false otherwise.
        /// </param>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (syncLock)
                {
                    // Unsubscribing before nulling the provider and setting the flag, all under
                    // the lock, keeps the setter from re-subscribing in between.
                    ClearRoutings();
                    ioProvider = null;
                    disposed = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Allocates the specified DSP-PairedIOs to indices.
        /// </summary>
        /// <typeparam name="T">The DSP-PairedIO type.</typeparam>
        /// <param name="items">The DSP-PairedIOs to be allocated.</param>
        /// <returns>A dictionary that allocates the specified DSP-PairedIOs to indices.</returns>
        private static Dictionary<T, int> Index<T>(IEnumerable<T> items)
        {
            PriroraAssert.Assert(items != null, "items is null.");
            // Each item maps to its zero-based position; for an array [a, b, c] the result is
            // {a:0, b:1, c:2}.
            return items.Select((s, i) => new { s, i }).ToDictionary(r => r.s, r => r.i);
        }
    }
}
