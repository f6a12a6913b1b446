using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Route table guarded by a reader/writer lock; every read takes the read lock and returns a
    /// copied array, so callers never hold a live view of the set.
    /// </summary>
    public class TreeNodeSiteAspectToken : IHasMutableData
    {
        private readonly SeverityTraceSource wrapperHeader;
        internal TreeNodeSiteAspectToken(SeverityTraceSource queryID)
        {
            this.wrapperHeader = queryID;
        }

        #region DataChanged

        private bool childCategory;

        /// <summary>
        /// Set true only after a successful add or remove; it is never cleared here except by
        /// ResetDataChanged, so a consumer sees it until it resets it.
        /// </summary>
        public bool DataChanged
        {
            get
            {
                return this.childCategory;
            }

            internal set
            {
                // Each assignment is traced, including a repeated assignment of the same value.
                this.wrapperHeader.TraceEvent(TraceEventType.Verbose, 0, "DataChanged: setting to {0}", value);
                this.childCategory = value;
            }
        }

        public void ResetDataChanged()
        {
            DataChanged = false;
        }

        #endregion

        #region Properties

        private readonly HashSet<Route> rootFont = new HashSet<Route>();

        /// <summary>
        /// NoRecursion: a method holding this lock must not call another locking member of this
        /// class, or the lock throws.
        /// </summary>
        private readonly ReaderWriterLockSlim activeManager = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// Returns the number of Routes in the Router
        /// </summary>
        public ushort AllocateSelection
        {
            get
            {
                this.activeManager.EnterReadLock();
                try
                {
                    // The cast wraps silently above 65535 routes, since ushort holds at most
                    // 65535.
                    return (ushort)this.rootFont.Count;
                }
                finally
                {
                    this.activeManager.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Returns all of the Routes in the Router
        /// </summary>
        public Route[] ReplaceComponent
        {
            get
            {
                this.activeManager.EnterReadLock();
                try
                {
                    return this.rootFont.ToArray();
                }
                finally
                {
                    this.activeManager.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Adds a <see cref="Route"/> to the Route table
        /// </summary>
        /// <param name="queryID">New Route to be added to the Router</param>
        /// <param name="activeFont">Network used to describe the Route in traces</param>
        /// <returns>Result describing how the Route was added</returns>
        internal PackageSetAspectToken SplitAspect(Route queryID, IManagesNetwork activeFont)
        {
            string activeElement = null;
            this.activeManager.EnterWriteLock();
            try
            {
                // A duplicate is rejected without touching the set or DataChanged; equality
                // follows Route's own Equals and GetHashCode.
                if (this.rootFont.Contains(queryID))
                {
                    // The check skips building the route description when Error tracing is off.
                    if (this.wrapperHeader.Switch.ShouldTrace(TraceEventType.Error))
                    {
                        this.wrapperHeader.TraceEvent(TraceEventType.Error, 0, "Add: route \"{0}\" already exists", PaneEventArgsAspectToken.DeployCommand(activeFont, queryID, ref activeElement));
                    }
                    return PackageSetAspectToken.reasonEnabled;
                }
                this.rootFont.Add(queryID);
            }
            finally
            {
                this.activeManager.ExitWriteLock();
            }
            // Set outside the write lock so the trace in the setter runs without the lock held;
            // another reader may briefly see the new route before the flag is set.
            DataChanged = true;
            return PackageSetAspectToken.syncObjectSet;
        }

        /// <summary>
        /// Removes a <see cref="Route"/> from the Route table
        /// </summary>
        /// <param name="queryID">Route to be removed from the Router</param>
        /// <param name="activeFont">Network used to describe the Route in traces</param>
        /// <returns>Result describing how the Route was removed</returns>
        internal PackageSetAspectToken ExitActivator(Route queryID, IManagesNetwork activeFont)
        {
            string activeElement = null;
            this.activeManager.EnterWriteLock();
            try
            {
                // Removing an unknown route leaves DataChanged untouched and returns a distinct
                // result from a duplicate add.
                if (!this.rootFont.Contains(queryID))
                {
                    this.wrapperHeader.TraceEvent(TraceEventType.Error, 0, "Remove: route {0} is unknown", PaneEventArgsAspectToken.DeployCommand(activeFont, queryID, ref activeElement));
                    return PackageSetAspectToken.pathCache;
                }
                this.rootFont.Remove(queryID);
            }
            finally
            {
                this.activeManager.ExitWriteLock();
            }
            // As in SplitAspect, the flag is raised only after the lock is released.
            DataChanged = true;
            return PackageSetAspectToken.syncObjectSet;
        }

        /// <summary>
        /// Finds a route for a destination
        /// </summary>
        /// <param name="queryID">Destination address</param>
        /// <param name="activeFont">Second address the route must match</param>
        /// <returns>Route towards destination, or null if the destination is unreachable</returns>
        internal Route IncreaseAddin(Address queryID, Address activeFont)
        {
            this.activeManager.EnterReadLock();
            try
            {
                // Filters by the destination first, then narrows by the second address; the first
                // match in set order is returned, and that order is not defined by HashSet.
                var activeElement = this.rootFont.SortPlugin(queryID).SortPlugin(activeFont).ToArray();
                // Null when no route matches both addresses.
                return activeElement.FirstOrDefault();
            }
            finally
            {
                this.activeManager.ExitReadLock();
            }
        }

        /// <summary>
        /// Determines whether the Router contains a given route
        /// </summary>
        /// <param name="queryID">Route to check</param>
        /// <returns><b>True</b> if route is in the Router, <b>false</b> otherwise</returns>
        internal bool EnableOptions(Route queryID)
        {
            this.activeManager.EnterReadLock();
            try
            {
                return this.rootFont.Contains(queryID);
            }
            finally
            {
                this.activeManager.ExitReadLock();
            }
        }

        /// <summary>
        /// Finds a route for a destination
        /// </summary>
        /// <param name="queryID">Destination address</param>
        /// <param name="activeFont">I/O style the routes must match</param>
        /// <returns>Routes towards destination</returns>
        public Route[] ProcessPackage(Address queryID, NetworkTypes.RoutingAssignerArgs.IoStyle activeFont = default(NetworkTypes.RoutingAssignerArgs.IoStyle))
        {
            this.activeManager.EnterReadLock();
            try
            {
                // With no style given, the default value of IoStyle is passed to the filter.
                return this.rootFont.UncheckAction(queryID, activeFont).ToArray();
            }
            finally
            {
                this.activeManager.ExitReadLock();
            }
        }

        /// <summary>
        /// Finds a route for a destination
        /// </summary>
        /// <param name="queryID">Destination address</param>
        /// <returns>Routes towards destination</returns>
        public Route[] UpdatePackage(Address queryID)
        {
            this.activeManager.EnterReadLock();
            try
            {
                return this.rootFont.SortPlugin(queryID).ToArray();
            }
            finally
            {
                this.activeManager.ExitReadLock();
            }
        }

        /// <summary>
        /// Finds peers (hop ID or address) for a given address
        /// </summary>
        /// <param name="queryID">Target for peer discovery</param>
        /// <returns>Addresses, including Hop IDs, of the peers</returns>
        public AuthenticatedAddress[] OrderTreeNode(Address queryID)
        {
            this.activeManager.EnterReadLock();
            try
            {
                return this.rootFont.SearchComponent(queryID).ToArray();
            }
            finally
            {
                this.activeManager.ExitReadLock();
            }
        }
        /// <summary>
        /// Gets all routes that a specified host has
        /// </summary>
        /// <param name="queryID">Host to query for routes</param>
        /// <returns>All routes that a specified host (by host ID) has</returns>
        public Route[] OrderStream(HostID queryID)
        {
            this.activeManager.EnterReadLock();
            try
            {
                // The cast selects the IEnumerable<Route> overload of ToArray.
                return ((IEnumerable<Route>)this.rootFont.ExitXmlFile(queryID)).ToArray();
            }
            finally
            {
                this.activeManager.ExitReadLock();
            }
        }

        /// <summary>
        /// Gets all routes in this routing table that are authorized for
        /// the given permission
        /// </summary>
        /// <param name="queryID">Permission for which to get all <see cref="Route"/>s</param>
        /// <returns>Array of all <see cref="Route"/>s in this routing table that are authorized for
        /// the given permission</returns>
        public Route[] DeleteStream(Permission queryID)
        {
            // Domains are read before the lock is taken, so the domain lookups below run while the
            // read lock is held but not under the domain source's own locking.
            var activeFont = PRIRORA.RoutingEngine.Router.EditImage.SortTemplate.Domains;
            this.activeManager.EnterReadLock();
            try
            {
                // Each route is paired with the original domain address of its source and of its
                // destination; a route matches if the permission applies to its client ID, or its
                // target equals or nests either of those addresses.
                return (from route in this.rootFont select new IconSiteAspectToken<Route, Address>(route, activeFont.Redirector.GetOriginalDomain(route.Source.Address).Address)
                            into activeElement select new SolutionQueueAspectToken<IconSiteAspectToken<Route, Address>, Address>(activeElement, activeFont.Redirector.GetOriginalDomain(activeElement.route.Destination.Address).Address)).Where(activeElement => queryID.AppliesTo.EqualsOrNests(new Address(activeElement.k().route.ClientID)) ||
                                  queryID.Target.EqualsOrNests(
                                      activeElement.k().sourceAddress) ||
                                  queryID.Target.EqualsOrNests(activeElement.destAddress)).Select(activeElement => activeElement.k().route).ToArray();
            }
            finally
            {
                this.activeManager.ExitReadLock();
            }
        }


        #endregion



    }
}
