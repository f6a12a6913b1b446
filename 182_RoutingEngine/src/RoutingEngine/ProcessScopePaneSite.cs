namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SolraLor.Permissions;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RoutingEngine;
    using PRIRORA.Severity;

    /// <summary>
    /// Holds the set of active routes and answers queries on it.
    /// </summary>
    public class ProcessScopePaneSite : IHasMutableData
    {
        /// <summary>
        /// Trace source.
        /// </summary>
        private readonly SeverityTraceSource childMessage;

        /// <summary>
        /// Data-changed flag.
        /// </summary>
        private bool managerHandle = false;

        /// <summary>
        /// Active route container.
        /// </summary>
        private readonly HashSet<Route> activeKeywords = new HashSet<Route>();

        /// <summary>
        /// Lock guarding the active routes.
        /// </summary>
        private readonly ReaderWriterLockSlim nextCaption = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessScopePaneSite"/> class using the specified trace source.
        /// </summary>
        /// <param name="childHandler">
        /// The trace source.
        /// </param>
        internal ProcessScopePaneSite(SeverityTraceSource childHandler)
        {
            // The trace source is used by DataChanged's setter and by the add and remove paths, so
            // it must be set before any of them run.
            this.childMessage = childHandler;
        }

        /// <summary>
        /// Gets a value indicating whether data changed.
        /// </summary>
        public bool DataChanged
        {
            get
            {
                return this.managerHandle;
            }

            // Every assignment is traced at Verbose level, including resetting to false, so the
            // flag changes can be followed in the trace output.
            internal set
            {
                ((TraceSource)this.childMessage).TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "DataChanged: setting to {0}",
                    value);
                // The flag is written without the route lock, so it can briefly lag the route set
                // as seen by another thread.
                this.managerHandle = value;
            }
        }

        /// <summary>
        /// Clears dataChanged value.
        /// </summary>
        public void ResetDataChanged()
        {
            // Goes through the property so the reset is traced like any other change.
            this.DataChanged = false;
        }

        /// <summary>
        /// Gets the active route count.
        /// </summary>
        public ushort HideSelection
        {
            get
            {
                this.nextCaption.EnterReadLock();
                try
                {
                    // The count is cast to ushort, so a set of more than 65535 routes would wrap;
                    // for example 65536 routes would report 0.
                    return (ushort)this.activeKeywords.Count;
                }
                finally
                {
                    this.nextCaption.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Gets the active route list.
        /// </summary>
        public Route[] UnregisterView
        {
            get
            {
                this.nextCaption.EnterReadLock();
                try
                {
                    // A copy is taken under the read lock so callers can enumerate the result
                    // after the lock is released without seeing later adds or removes.
                    return this.activeKeywords.ToArray<Route>();
                }
                finally
                {
                    this.nextCaption.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Adds a route definition.
        /// </summary>
        /// <param name="childHandler">
        /// The route.
        /// </param>
        /// <param name="sessionPosition">
        /// The network manager.
        /// </param>
        /// <returns>
        /// A result telling whether the route was newly added or already existed.
        /// </returns>
        internal SymbolFactoryPaneSite ReduceToolbar(Route childHandler, IManagesNetwork sessionPosition)
        {
            // Passed by ref to LoadMenuItem, which may fill it while formatting the route for the
            // log message.
            string lastCategory = null;

            this.nextCaption.EnterWriteLock();
            try
            {
                // Duplicate check and insert both happen under one write lock, so two threads
                // adding the same route cannot both succeed.
                if (this.activeKeywords.Contains(childHandler))
                {
                    // ShouldTrace is checked first so the route text is only formatted when Error
                    // events are enabled.
                    if (((TraceSource)this.childMessage).Switch.ShouldTrace(TraceEventType.Error))
                    {
                        ((TraceSource)this.childMessage).TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Add: route \"{0}\" already exists",
                            SelectionLoaderPaneSite.LoadMenuItem(sessionPosition, childHandler, ref lastCategory));
                    }

                    // A duplicate leaves the set and DataChanged untouched.
                    return SymbolFactoryPaneSite.lastCategory;
                }

                this.activeKeywords.Add(childHandler);
            }
            finally
            {
                this.nextCaption.ExitWriteLock();
            }

            // Set after the lock is released, and only when the set actually changed.
            this.DataChanged = true;
            return SymbolFactoryPaneSite.currentOptions;
        }

        /// <summary>
        /// Removes a route.
        /// </summary>
        /// <param name="childHandler">
        /// The route.
        /// </param>
        /// <param name="sessionPosition">
        /// The network manager.
        /// </param>
        /// <returns>
        /// A result telling whether the route was found and removed or was unknown.
        /// </returns>
        internal SymbolFactoryPaneSite SearchReference(Route childHandler, IManagesNetwork sessionPosition)
        {
            string lastCategory = null;

            this.nextCaption.EnterWriteLock();
            try
            {
                // Unlike the add path, this logs the error without checking ShouldTrace first, so
                // the route text is always formatted for an unknown route.
                if (!this.activeKeywords.Contains(childHandler))
                {
                    ((TraceSource)this.childMessage).TraceEvent(
                         TraceEventType.Error,
                         0,
                         "Remove: route {0} is unknown",
                         SelectionLoaderPaneSite.LoadMenuItem(sessionPosition, childHandler, ref lastCategory));

                    // An unknown route leaves the set and DataChanged untouched.
                    return SymbolFactoryPaneSite.containerInstance;
                }

                this.activeKeywords.Remove(childHandler);
            }
            finally
            {
                this.nextCaption.ExitWriteLock();
            }

            // Reached only after a successful remove, so a failed remove never marks the data as
            // changed.
            this.DataChanged = true;
            return SymbolFactoryPaneSite.currentOptions;
        }

        /// <summary>
        /// Gets a route based on source and destination.
        /// </summary>
        /// <param name="childHandler">
        /// Source address.
        /// </param>
        /// <param name="sessionPosition">
        /// Destination Address.
        /// </param>
        /// <returns>
        /// Route or null.
        /// </returns>
        internal Route ChangeTreeNode(Address childHandler, Address sessionPosition)
        {
            this.nextCaption.EnterReadLock();
            try
            {
                // Filters by the first address and then filters that result by the second, so only
                // routes matching both survive.
                Route[] releaseEvent = ClientAttributePaneSite.RebuildStore(ClientAttributePaneSite.RebuildStore(this.activeKeywords, childHandler), sessionPosition).ToArray();
                // Returns the first match or null when none match; with several matches the choice
                // follows HashSet enumeration order, which is not defined.
                return releaseEvent.FirstOrDefault();
            }
            finally
            {
                this.nextCaption.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns whether route is present.
        /// </summary>
        /// <param name="childHandler">
        /// Route to search for.
        /// </param>
        /// <returns>
        /// True if present, false if not.
        /// </returns>
        internal bool ResolveAction(Route childHandler)
        {
            this.nextCaption.EnterReadLock();
            try
            {
                return this.activeKeywords.Contains(childHandler);
            }
            finally
            {
                this.nextCaption.ExitReadLock();
            }
        }

        /// <summary>
        /// Search the routes for all that match the specified address pair.
        /// </summary>
        /// <param name="childHandler">
        /// Address to match
        /// </param>
        /// <param name="sessionPosition">
        /// Address or endpoints to match.
        /// </param>
        /// <returns>
        /// Routes or empty array.
        /// </returns>
        public Route[] OrderTemplate(Address childHandler, IoStyle sessionPosition = default(IoStyle))
        {
            this.nextCaption.EnterReadLock();
            try
            {
                // ToArray runs the query while the read lock is held; a lazy result escaping the
                // lock could race with writers.
                return ClientAttributePaneSite.AttachAssistant(this.activeKeywords, childHandler, sessionPosition).ToArray();
            }
            finally
            {
                this.nextCaption.ExitReadLock();
            }
        }

        /// <summary>
        /// Gets a list of matching routes.
        /// </summary>
        /// <param name="childHandler">
        /// The address.
        /// </param>
        /// <returns>
        /// A list of matching routes.
        /// </returns>
        public Route[] PrintGroup(Address childHandler)
        {
            this.nextCaption.EnterReadLock();
            try
            {
                // Materialized inside the lock for the same reason as the other lookups.
                return ClientAttributePaneSite.RebuildStore(this.activeKeywords, childHandler).ToArray();
            }
            finally
            {
                this.nextCaption.ExitReadLock();
            }
        }

        /// <summary>
        /// Get list of matching authenticated addresses.
        /// </summary>
        /// <param name="childHandler">
        /// Address to check for. 
        /// </param>
        /// <returns>
        /// Array of matching authenticated addresses.
        /// </returns>
        public AuthenticatedAddress[] LoadEmulator(Address childHandler)
        {
            this.nextCaption.EnterReadLock();
            try
            {
                // Materialized inside the lock so the returned array does not depend on later
                // changes to the set.
                return ClientAttributePaneSite.AttachContext(this.activeKeywords, childHandler).ToArray();
            }
            finally
            {
                this.nextCaption.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns a list of routes by host.
        /// </summary>
        /// <param name="childHandler">
        /// Host to look for.
        /// </param>
        /// <returns>
        /// The collection of routes.
        /// </returns>
        public Route[] ReduceAspect(HostID childHandler)
        {
            this.nextCaption.EnterReadLock();
            try
            {
                // Materialized inside the lock so the returned array does not depend on later
                // changes to the set.
                return ClientAttributePaneSite.DisconnectServer(this.activeKeywords, childHandler).ToArray();
            }
            finally
            {
                this.nextCaption.ExitReadLock();
            }
        }

        /// <summary>
        /// Returns the routes visible through a specified permission.
        /// </summary>
        /// <param name="childHandler">
        /// Permissions to test against.
        /// </param>
        /// <returns>
        /// Collection of routes.
        /// </returns>
        public Route[] AddIcon(Permission childHandler)
        {
            // The helper carries the permission and domain manager into the query's delegates.
            DeviceSerializerPaneSite hideScope = new DeviceSerializerPaneSite();
            hideScope.sessionPosition = childHandler;
            // The domain manager is read before the lock is taken, so the lock never covers that
            // call.
            hideScope.childHandler = Router.ShowMenuItem.SelectAction.Domains;
            this.nextCaption.EnterReadLock();
            try
            {
                // Each route is paired with its original source, then its original destination,
                // then filtered by the permission; the trailing select recovers the route.
                return
                    this.activeKeywords.Select(hideScope.DetachMenu)
                        .Select(hideScope.SearchServer)
                        .Where(hideScope.OrderDisk)
                        .Select(target => target.k().route)
                        .ToArray();
            }
            finally
            {
                this.nextCaption.ExitReadLock();
            }
        }

        /// <summary>
        /// Resolves original route addresses and checks them against a permission.
        /// </summary>
        private sealed class DeviceSerializerPaneSite
        {
            /// <summary>
            /// Domain manager.
            /// </summary>
            public IManagesDomains childHandler;

            /// <summary>
            /// Permission to test against.
            /// </summary>
            public Permission sessionPosition;

            /// <summary>
            /// Pairs a route with its original source address.
            /// </summary>
            /// <param name="childHandler">
            /// The route.
            /// </param>
            /// <returns>
            /// The route with its source address.
            /// </returns>
            public StreamStackPaneSite<Route, Address> DetachMenu(Route childHandler)
            {
                // The route's source address is mapped through the redirector to its original
                // domain address before the permission check.
                return new StreamStackPaneSite<Route, Address>(childHandler, this.childHandler.Redirector.GetOriginalDomain(childHandler.Source.Address).Address);
            }

            /// <summary>
            /// Adds the original destination address.
            /// </summary>
            /// <param name="childHandler">
            /// The route with its source address.
            /// </param>
            /// <returns>
            /// The route with its source and destination addresses.
            /// </returns>
            public ToolbarScopePaneSite<StreamStackPaneSite<Route, Address>, Address> SearchServer(StreamStackPaneSite<Route, Address> childHandler)
            {
                // Wraps the source pair and adds the destination resolved the same way.
                return new ToolbarScopePaneSite<StreamStackPaneSite<Route, Address>, Address>(childHandler, this.childHandler.Redirector.GetOriginalDomain(childHandler.route.Destination.Address).Address);
            }

            /// <summary>
            /// Checks whether the permission covers the route.
            /// </summary>
            /// <param name="childHandler">
            /// The route with its source and destination addresses.
            /// </param>
            /// <returns>
            /// True if the route is visible through the permission.
            /// </returns>
            public bool OrderDisk(ToolbarScopePaneSite<StreamStackPaneSite<Route, Address>, Address> childHandler)
            {
                Address appliesTo = this.sessionPosition.AppliesTo;
                // A permission whose AppliesTo equals or nests the route's client ID covers the
                // route outright.
                if (!appliesTo.EqualsOrNests(new Address(childHandler.k().route.ClientID)))
                {
                    Address target = this.sessionPosition.Target;
                    // Otherwise the route is visible when Target equals or nests either the
                    // original source or the original destination address.
                    if (!target.EqualsOrNests(childHandler.k().sourceAddress))
                    {
                        return this.sessionPosition.Target.EqualsOrNests(childHandler.destAddress);
                    }
                }

                return true;
            }
        }
    }
}
