namespace PRIRORA.RoutingEngine
{
    using PRIRORA.NetworkTypes.InputActionLib;

    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Provides a map of key/value pairs to be used by a stream switch at a site to resolve routes.
    /// </summary>
    /// <typeparam name="TArgs">type of input action event data</typeparam>
    /// <typeparam name="T">type of routable source</typeparam>
    public abstract class MenuStreamPaneSite<T, TArgs> : IDisposable
        where T : ClientProviderPaneSite<TArgs>
        where TArgs : EventArgs, ISpecifiesInputActionData
    {
        /// <summary>
        /// Holds the source legs connected to each destination index.
        /// </summary>
        private readonly QueueQueuePaneSite<EmulatorEventArgsPaneSite<NetworkResolverPaneSite<T>>> connections = new QueueQueuePaneSite<EmulatorEventArgsPaneSite<NetworkResolverPaneSite<T>>>();

        /// <summary>
        /// Occurs when [route resolved].
        /// </summary>
        public event EventHandler<PluginResolverPaneSite<TArgs>> sessionPosition;

        /// <summary>
        /// Initializes a new instance of the <see cref="MenuStreamPaneSite&lt;T, TArgs&gt;"/> class.
        /// </summary>
        protected MenuStreamPaneSite()
        {
        }

        /// <summary>
        /// Sees if the source is already routed.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>True if the source is routed. Otherwise, false.</returns>
        private bool IsRouted(T source)
        {
            bool containsDest = connections.AttachAssistant.Any(sources => sources.Any(leg => leg.ProcessQueue.Equals(source)));
            return containsDest;
        }

        /// <summary>
        /// Gets the connected sources.
        /// </summary>
        /// <value>The connected sources.</value>
        private IEnumerable<T> ConnectedSources
        {
            get
            {
                return connections.AttachAssistant.SelectMany(SelectSources).Distinct();
            }
        }

        /// <summary>
        /// Connect a source leg to a destination.
        /// </summary>
        /// <param name="sourceLeg">The source leg.</param>
        /// <param name="destIndex">The dest index.</param>
        /// <returns>true if the source was connected; otherwise, false if the source is already connected to the destination.</returns>
        public bool DisconnectServer(NetworkResolverPaneSite<T> sourceLeg, int destIndex)
        {
            if (sourceLeg == null)
            {
                throw new ArgumentNullException("sourceLeg");
            }

            lock (this.connections)
            {
                // Checked before the leg is added, so the handler is attached only when the source
                // had no leg on any destination; a source on several destinations stays subscribed
                // exactly once.
                bool firstDest = IsRouted(sourceLeg.ProcessQueue);

                if (this.connections.DisableNode(destIndex))
                {
                    var sources = this.connections[destIndex];
                    // A leg that already sits on this destination is not added again, which keeps
                    // each destination's leg set free of duplicates.
                    if (sources.Contains(sourceLeg))
                    {
                        return false;
                    }

                    sources.Add(sourceLeg);
                }
                else
                {
                    // The first leg for a destination creates its set; an index is present in the
                    // table only while it has at least one leg.
                    this.connections[destIndex] = new EmulatorEventArgsPaneSite<NetworkResolverPaneSite<T>> { sourceLeg };
                }

                if (!firstDest)
                {
                    sourceLeg.ProcessQueue.activeLine += OnSourceAction;
                }

                return true;
            }
        }

        /// <summary>
        /// Disconnects the specified source from the destination.
        /// </summary>
        /// <param name="sourceLeg">The source leg.</param>
        /// <param name="destIndex">The dest index.</param>
        /// <returns>true if the source was disconnected; otherwise, false if the source is not connected to the destination.</returns>
        public bool AttachContext(NetworkResolverPaneSite<T> sourceLeg, int destIndex)
        {
            // Reading ProcessQueue throws if sourceLeg itself is null, so only a null source gets
            // this ArgumentException.
            if (Equals(sourceLeg.ProcessQueue, null))
            {
                throw new ArgumentException("Routable source is null", "sourceLeg");
            }

            lock (this.connections)
            {
                if (!this.connections.DisableNode(destIndex))
                {
                    return false;
                }

                var sources = this.connections[destIndex];
                if (!sources.Contains(sourceLeg))
                {
                    return false;
                }

                sources.Remove(sourceLeg);
                
                if (sources.Count == 0)
                {
                    // Drops the emptied set so an index with no legs never stays in the table.
                    this.connections.AttachContext(destIndex);
                }

                // Checked after removal, so the handler is detached only when the source's last
                // leg anywhere is gone; other destinations keep receiving its actions.
                if (!IsRouted(sourceLeg.ProcessQueue))
                {
                    sourceLeg.ProcessQueue.activeLine -= OnSourceAction;
                }

                return true;
            }
        }

        /// <summary>
        /// Clears all connections.
        /// </summary>
        public void CloseConfig()
        {
            lock (connections)
            {
                // Nothing to unsubscribe when the table is empty.
                if (connections.RebuildStore == 0)
                {
                    return;
                }

                // Every distinct source is unsubscribed before the table is cleared, because once
                // the legs are gone the sources can no longer be found.
                foreach (var source in this.ConnectedSources)
                {
                    source.activeLine -= OnSourceAction;
                }

                connections.ChangeMethod();
            }
        }

        private void OnRouteResolved(PluginResolverPaneSite<TArgs> args)
        {
            // Copied to a local so a handler removed on another thread between the check and the
            // call cannot cause a null call.
            var handler = sessionPosition;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        private void OnSourceAction(Object sender, TArgs actionArgs)
        {
            // The cast throws InvalidCastException if the event is raised with a sender that is
            // not a T.
            var source = (T)sender;

            lock (this.connections)
            {
                // Matches legs of the sending source whose CopyCommand plus one is among the
                // action's numbers; e.g. a CopyCommand of 0 is triggered by number 1.
                var newConnections = from connVector in this.connections
                                     select new ConfigLoaderPaneSite<int, IEnumerable<NetworkResolverPaneSite<T>>>(
                                         connVector.Key,
                                         (from legInfo in connVector.Value
                                          where legInfo.ProcessQueue.Equals(source) && actionArgs.Data.Numbers.Contains(legInfo.CopyCommand + 1)
                                          select legInfo).ToArray());

                // ToArray runs the query while the lock is held, so it reads a stable snapshot of
                // the table.
                var filteredConnections = newConnections.Where(HasSourceLegs).ToArray();

                foreach (var connection in filteredConnections)
                {
                    foreach (var sourceLeg in connection.sourceLegs)
                    {
                        var args = new PluginResolverPaneSite<TArgs>(sourceLeg.CopyCommand, connection.destLeg, actionArgs);

                        // Handlers run inside the lock, so a handler that connects or disconnects
                        // on another thread waits until this action has been dispatched.
                        OnRouteResolved(args);
                    }
                }
            }
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="MenuStreamPaneSite&lt;T, TArgs&gt;"/> class.
        /// </summary>
        ~MenuStreamPaneSite()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // From the finalizer the sources may already be collected, so nothing is unsubscribed
            // there.
            if (!disposing)
            {
                return;
            }

            // Unsubscribing lets sources stop holding this instance through their events.
            CloseConfig();
            if (sessionPosition == null)
            {
                return;
            }

            sessionPosition = null;
        }

        private static IEnumerable<T> SelectSources(EmulatorEventArgsPaneSite<NetworkResolverPaneSite<T>> sourceLegs)
        {
            return sourceLegs.Select(GetSource);
        }

        private static T GetSource(NetworkResolverPaneSite<T> sourceLeg)
        {
            return sourceLeg.ProcessQueue;
        }

        private static bool HasSourceLegs(ConfigLoaderPaneSite<int, IEnumerable<NetworkResolverPaneSite<T>>> connection)
        {
            return connection.sourceLegs.Any();
        }
    }
}
