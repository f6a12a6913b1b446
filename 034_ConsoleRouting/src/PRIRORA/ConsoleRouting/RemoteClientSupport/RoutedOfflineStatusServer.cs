/*
 * Publishes, for each named route point, the offline status of the hosts whose sources are routed
 * to it, through one assigner function per point. The public class only wraps a
 * RouteStatusTracker. Callers register DSP dests, and each dest whose route point has a function
 * is handed to a DspDestRouteNamesRefresher, which calls back ProcessDspDestRoutes with that
 * dest's routes. Route processing fills the host lists of this tracker and of every slave's
 * tracker, then pushes current offline statuses to the displays. Host offline changes arrive
 * separately through OfflineStatusHandler and refresh the displays of every route point under the
 * tracker's lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleRouting.RemoteClientSupport
{
    public class RoutedOfflineStatusServer
    {
        /// <summary>
        /// Supplies the slave servers whose trackers receive per-component host lists and display
        /// updates, the function ids for each route point, and a label used in verbose traces.
        /// </summary>
        public interface IRoutedOfflineStatusProcessingBlock
        {
            /// <summary>
            /// A collection of all of the processing blocks.
            /// </summary>
            IEnumerable<RoutedOfflineStatusServer> Slaves { get; }

            /// <summary>
            /// Create a function id
            /// </summary>
            /// <param name="functionName">The name of the function</param>
            /// <returns>A function id</returns>
            FunctionId BuildFunctionId(string functionName);

            /// <summary>
            /// Debugging aid
            /// </summary>
            /// <returns></returns>
            string DebugMessage();
        }

        private static readonly SeverityTraceSource TraceSource
            = new SeverityTraceSource("ConsoleRouting.RemoteClientSupport.RoutedAddressServer");

        /// <summary>
        /// Appended to each route point's name to form its function name, so a point named X gets a
        /// function built from "X Routed Offline Status".
        /// </summary>
        private const string FunctionNameSuffix = " Routed Offline Status";

        private readonly RouteStatusTracker tracker;

        public RoutedOfflineStatusServer(IRoutedOfflineStatusProcessingBlock processingBlock,
            IEnumerable<NamedRoutePoint> destRoutePoints)
        {
            PriroraAssert.Assert(processingBlock != null);

            PriroraAssert.Assert(destRoutePoints != null);

            // The tracker builds its functions and subscribes to offline status changes at once,
            // so events can arrive before any dest is registered; with no route point in
            // routedHosts yet, they send nothing.
            tracker = new RouteStatusTracker(processingBlock, destRoutePoints);
        }

        /// <summary>
        /// One shared, argument-less status sent when no host is routed to a route point, to blank
        /// its displays here and on every slave.
        /// </summary>
        static private readonly BoolListValueEventArgs EmptyStatus = new BoolListValueEventArgs();

        private static Dictionary<NamedRoutePoint, RoutedHostsOfflineStatusAssignerFunction> BuildFunctions
            (IRoutedOfflineStatusProcessingBlock processingBlock,
            IEnumerable<NamedRoutePoint> routePoints)
        {
            // The route points become dictionary keys, so a duplicate route point in the input
            // makes ToDictionary throw ArgumentException.
            return routePoints.ToDictionary(routePoint => routePoint,
                routePoint => new RoutedHostsOfflineStatusAssignerFunction(processingBlock.BuildFunctionId(routePoint.Name + RoutedOfflineStatusServer.FunctionNameSuffix)));
        }

        /// <summary>
        /// A dest whose route point, built from the dest and index, has no function is ignored by
        /// the tracker.
        /// </summary>
        public void RegisterRoutingDest(IDspDest dspDest, int index = 0)
        {
            PriroraAssert.Assert(dspDest != null);
            tracker.RegisterRoutingDest(dspDest, index);
        }

        /// <summary>
        /// Holds the route point to host mapping for one server; slave trackers are written
        /// directly by the master's ProcessDspDestRoutes, which takes each slave's own syncObject.
        /// </summary>
        private class RouteStatusTracker : DspDestRouteNamesRefresher.IHandler
        {
            private readonly object syncObject = new object();
            /// <summary>
            /// Last reported offline flag per host; entries are only ever added or overwritten, so
            /// a host that is no longer routed keeps its last value.
            /// </summary>
            private readonly Dictionary<HostID, bool> hostOfflineStatus = new Dictionary<HostID, bool>();
            private readonly Dictionary<IDspDest, NamedRoutePoint> destRoutePoints = new Dictionary<IDspDest, NamedRoutePoint>();

            /// <summary>
            /// Hosts currently routed to each route point; a key appears only after
            /// ProcessDspDestRoutes has run for it, either on this tracker or as a slave.
            /// </summary>
            private readonly Dictionary<NamedRoutePoint, List<HostID>> routedHosts 
                = new Dictionary<NamedRoutePoint, List<HostID>>();

            private readonly IRoutedOfflineStatusProcessingBlock processingBlock;

            private readonly Dictionary<NamedRoutePoint, RoutedHostsOfflineStatusAssignerFunction> functions;

            private readonly DspDestRouteNamesRefresher refresher;

            public RouteStatusTracker(IRoutedOfflineStatusProcessingBlock block, IEnumerable<NamedRoutePoint> routePoints)
            {
                processingBlock = block;
                functions = RoutedOfflineStatusServer.BuildFunctions(processingBlock, routePoints);
                refresher = new DspDestRouteNamesRefresher(this);
                // The handler is not unsubscribed in this class, so the singleton's event keeps a
                // reference to this tracker.
                OfflineStatusHandler.Instance.OfflineStatusChanged += HandleOfflineStatusChangedEvent;
            }
            /// <summary>
            /// Stores the new status only for a host found in some route point's list, yet resends
            /// the status list of every route point, so one host change refreshes all of this
            /// tracker's displays.
            /// </summary>
            private void UpdateOfflineStatus(HostID hostId, bool offlineStatus)
            {
                RoutedOfflineStatusServer.TraceSource.TraceEvent(TraceEventType.Verbose, 0,
                    "HandleOfflineStatusChangedEvent for " + processingBlock.DebugMessage());

                lock (syncObject)
                {
                    foreach (NamedRoutePoint routePoint in routedHosts.Keys)
                    {
                        if (routedHosts[routePoint].Contains(hostId))
                        {
                            // A host routed to two route points is simply written twice with the
                            // same value.
                            hostOfflineStatus[hostId] = offlineStatus;
                        }

                        // GetOfflineStatuses takes syncObject again; Monitor locks are re-entrant,
                        // so this nested lock on the same thread does not block.
                        GetFunction(routePoint)?.SendToDisplays(new BoolListValueEventArgs(GetOfflineStatuses(routePoint)));
                    }
                }
            }

            /// <summary>
            /// Receive notice of a changed state.
            /// </summary>
            /// <param name="sender">The event author, ignored.</param>
            /// <param name="e">The event arguments
            /// containing notice of the state change.</param>
            private void HandleOfflineStatusChangedEvent(object sender, EventArgs e)
            {
                // Events of any other argument type are ignored.
                OfflineStatusEventArgs statusArgs = e as OfflineStatusEventArgs;

                if (statusArgs == null)
                {
                    return;
                }

                UpdateOfflineStatus(statusArgs.HostId, statusArgs.OfflineStatus);
            }

            private void ClearDisplays(NamedRoutePoint routePoint)
            {
                GetFunction(routePoint)?.SendToDisplays(RoutedOfflineStatusServer.EmptyStatus);
                // Slaves are cleared for the same route point key; a slave with no function for it
                // is skipped by the null check.
                processingBlock.Slaves.ForEach(connection => connection.tracker.GetFunction(routePoint)?.SendToDisplays(RoutedOfflineStatusServer.EmptyStatus));
            }

            private List<bool> GetOfflineStatuses(NamedRoutePoint routePoint)
            {
                // Hosts with no recorded status are left out, so the list can be shorter than the
                // point's host list; for example, host A offline and host B unknown give [true].
                List<bool> statuses = new List<bool>();

                lock (syncObject)
                {
                    PriroraAssert.Assert(routedHosts.ContainsKey(routePoint));

                    foreach (HostID hostId in routedHosts[routePoint])
                    {
                        if (hostOfflineStatus.ContainsKey(hostId))
                        {
                            statuses.Add(hostOfflineStatus[hostId]);
                        }
                        else
                        {
                            RoutedOfflineStatusServer.TraceSource.
                                TraceEvent(TraceEventType.Information, 0,
                                    "No routed offline status found for HostId {0} connected to routePoint [{1}]",
                                    hostId,
                                    routePoint);
                        }
                    }
                }

                return statuses;
            }

            public void RegisterRoutingDest(IDspDest dspDest, int index = 0)
            {
                PriroraAssert.Assert(dspDest != null);

                bool registered = false;

                // A dest can be added only once: a second registration whose route point has a
                // function throws from Dictionary.Add.
                lock (destRoutePoints)
                {
                    var routePoint = NamedRoutePoint.BuildFromRoutable(dspDest, index);

                    if (functions.ContainsKey(routePoint))
                    {
                        destRoutePoints.Add(dspDest, routePoint);
                        registered = true;
                    }
                }

                if (registered)
                {
                    // Registration with the refresher happens outside the lock and only after the
                    // mapping exists, so ProcessDspDestRoutes can find the dest's route point when
                    // it is called back.
                    refresher.RegisterRoutingDest(dspDest);
                }
            }

            private RoutedHostsOfflineStatusAssignerFunction GetFunction(NamedRoutePoint routePoint)
            {
                RoutedHostsOfflineStatusAssignerFunction function;
                return
                    functions.TryGetValue(routePoint, out function) ? function : null;
            }

            /// <summary>
            /// Splits the dest's routes across the slaves by destination component. Slave n,
            /// counted from 1 in Slaves order, receives the source host of the first route whose
            /// destination component is n, and this tracker receives all of those hosts. For
            /// example, with two slaves and routes to components 1 and 3, the first slave gets the
            /// component-1 host, the second gets an empty list, the component-3 route is dropped,
            /// and this tracker holds one host.
            /// </summary>
            public void ProcessDspDestRoutes(RoutesEventArgs<IDspDest> e)
            {
                IDspDest dspDest = e.Routable;
                if (dspDest == null)
                {
                    throw new ArgumentException("DSP dest is null", nameof(e));
                }

                NamedRoutePoint routePoint;
                if (!destRoutePoints.TryGetValue(dspDest, out routePoint))
                {
                    // Only dests added by RegisterRoutingDest are accepted; any other dest is
                    // rejected.
                    throw new ArgumentException("Unknown dest", nameof(e));
                }

                RoutedOfflineStatusServer.TraceSource.TraceEvent
                    (TraceEventType.Verbose, 0, $"ReportRoutesFromSource {dspDest}");

                const int firstComponent = 1;

                var routedHostIds = new List<HostID>();

                int i = firstComponent;
                { 
                    // The slave sequence is walked once in order, and its position fixes the
                    // component number each slave is matched against.
                    foreach (var slave in processingBlock.Slaves.Select(rpt => rpt.tracker).ToArray())
                    {
                        var matchingRoute = e.Routes.FirstOrDefault(route => route.Destination.Address.Component == i);
                        if (matchingRoute != null)
                        {
                            Address sourceAddress = matchingRoute.Source.Address;
                            var hostId = sourceAddress.HostID;
                            routedHostIds.Add(hostId);

                            lock (slave.syncObject)
                            {
                                // Each slave's list is replaced rather than merged, so a host
                                // routed earlier to that component drops out once the route moves.
                                slave.routedHosts[routePoint] = new List<HostID> { hostId };
                            }
                        }
                        else
                        {

                            lock (slave.syncObject)
                            {
                                slave.routedHosts[routePoint] = new List<HostID>();
                            }
                        }

                        i += 1;
                    }
                }

                // The whole list is replaced, so hosts from earlier routes drop out of this
                // point's status display.
                lock (syncObject)
                    routedHosts[routePoint] = new List<HostID>(routedHostIds);


                if (routedHostIds.Any())
                {
                    foreach (HostID currentHostId in routedHostIds)
                    {
                        // The current status is queried rather than waiting for an event, so a
                        // newly routed host shows its state at once; each update also resends
                        // every route point's list on this tracker and on each slave.
                        bool isHostOffline = OfflineStatusHandler.Instance.IsHostIdOffline(currentHostId);

                        UpdateOfflineStatus(currentHostId, isHostOffline);

                        processingBlock.Slaves.ForEach(block => block.tracker.UpdateOfflineStatus(currentHostId, OfflineStatusHandler.Instance.IsHostIdOffline(currentHostId)));
                    }
                }
                else
                {
                    // With no host routed, UpdateOfflineStatus is never called for this change, so
                    // the displays are blanked directly here.
                    ClearDisplays(routePoint);
                }
            }
        }
    }
}
