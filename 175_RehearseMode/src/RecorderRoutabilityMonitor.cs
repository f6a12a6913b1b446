using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Route = PRIRORA.RoutingEngine.Route;

namespace RehearseMode
{
    /// <summary>
    /// Monitors recorder-routing-related changes for a specified <see cref="ServerSiteActivityQueue" />
    /// and batches notifications sent to it.
    /// </summary>
    class RecorderRoutabilityMonitor
    {
        /// <summary>
        /// Only these values are queued into the batcher; Unknown is never queued by this class, so
        /// seeing it in a batch means some other caller put it there.
        /// </summary>
        private enum NotificationSource
        {
            Unknown,
            SelectedChannelBlockIdsChanged,
            PerChannelBlockCountChanged,
            RouteChanged,
            PathsConfigurationChanged
        }

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("RecorderRoutabilityMonitor", SourceLevels.Information);

        private readonly ServerSiteActivityQueue service;
        private readonly Batcher<NotificationSource> notificationBatcher;
        /// <summary>
        /// Quiet period in milliseconds that is handed to the batcher, so bursts of route or
        /// ownership events inside that window produce one routability notification rather than one
        /// per event.
        /// </summary>
        private const int BatchInterval = 50;

        private static readonly SeverityTraceSource batcherTrace =
            new SeverityTraceSource("RecorderRoutabilityMonitorBatcher", SourceLevels.Information);

        /// <summary>
        /// Create an instance of this class.
        /// </summary>
        /// <param name="service">
        /// Service whose recorder-routing-related changes are being monitored and batched.
        /// </param>
        public RecorderRoutabilityMonitor(ServerSiteActivityQueue service)
        {
            // The batcher is built before any handler is attached because every handler calls
            // AddData on it, and a route event raised during construction would otherwise find a
            // null field.
            notificationBatcher = new Batcher<NotificationSource>("RecorderRoutabilityChangedNotificationBatcher",
                batcherTrace, ProcessNotifications, BatchInterval);
            // The service raises this after client calls that change the selected recorder or
            // channel block ownership, so those changes pass through the same batching as route
            // changes.
            service.rootPropStore += OnSelectedChannelBlockIdsChanged;
            Router.Instance.RoutingServer.RouteMade += OnRouteChanged;
            Router.Instance.RoutingServer.RouteUnmade += OnRouteChanged;
            Singleton<RecorderRoutingManager>.Instance.PerChannelBlockCountChanged += OnPerChannelBlockCountChanged;
            RehearsalEnvironment.PathsConfigurationChanged += OnPathsConfigurationChanged;
            // The service is stored after the subscriptions. A batch can only fire after the
            // BatchInterval delay, by which point the constructor has finished, and only then does
            // GetPairedIoCollection read it.
            this.service = service;
        }

        /// <summary>
        /// The event raised after the service has changed and notified its clients.
        /// </summary>
        public event EventHandler RoutabilityChanged;

        /// <summary>
        /// The list of recorder routes which have a recorder on one end and a destination in a recorder channel block on the other.
        /// </summary>
        public Route[] RecorderRoutes
        {
            // Each access scans the whole route database and, for every route, rebuilds the
            // paired-IO collection, so the cost grows with routes multiplied by pairs. Read it
            // once per notification.
            get { return RouteDatabase.Instance.All.Where(IsRecorderRoute).ToArray(); }
        }

        /// <summary>
        /// The list of paired connection-port pairs of recorders with channels whose owner is the <see cref="ServerSiteActivityQueue.SearchDisk" />.
        /// </summary>
        public Tuple<PairedIO, PairedIO>[] PairedIoCollection
        {
            get { return GetPairedIoCollection(); }
        }

        /// <summary>
        /// Tell this monitor to fire an event saying that something that affects recorder routing has changed.
        /// </summary>
        private void OnRoutabilityChanged()
        {
            RoutabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The monitored <see cref="ServerSiteActivityQueue" />'s recorder id has changed.
        /// Notify its monitor.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void OnSelectedChannelBlockIdsChanged(object sender, EventArgs e)
        {
            notificationBatcher.AddData(NotificationSource.SelectedChannelBlockIdsChanged);
        }

        /// <summary>
        /// Something affecting recorder routing has changed.
        /// Notify the monitor of the <see cref="ServerSiteActivityQueue" />.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void OnRouteChanged(object sender, RouteEventArgs e)
        {
            notificationBatcher.AddData(NotificationSource.RouteChanged);
        }

        /// <summary>
        /// Notify the monitor of the <see cref="ServerSiteActivityQueue" />
        /// that the channel block count has changed.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void OnPerChannelBlockCountChanged(object sender, IntValueEventArgs e)
        {
            notificationBatcher.AddData(NotificationSource.PerChannelBlockCountChanged);
        }

        /// <summary>
        /// Notify the monitor of the <see cref="ServerSiteActivityQueue" />
        /// that the recorded block routing configuration has changed.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void OnPathsConfigurationChanged(object sender, EventArgs e)
        {
            notificationBatcher.AddData(NotificationSource.PathsConfigurationChanged);
        }

        /// <summary>
        /// Determine whether a recorder route connects a monitored recorder and a memory channel
        /// that is currently owned by the recorded.
        /// </summary>
        /// <param name="route">The route to consider.</param>
        /// <returns>True if the route is currently in use.</returns>
        private bool IsRouteInUse(Route route)
        {
            // The collection is fetched again on each call, so the answer tracks the recorder
            // selected at this moment. An empty collection, from no recorder or an unknown one,
            // makes every route count as not in use.
            foreach (Tuple<PairedIO, PairedIO> w in GetPairedIoCollection())
            {
                PairedIO s = w.Item1;
                PairedIO t = w.Item2;
                if (s != null)
                {
                    // The recorder side matches through resolved component domains with nesting: a
                    // route to any sub-address of the recorder's input or output counts.
                    if (Recorder.ResolveComponents(s.Input).Any(domain => domain.Address.EqualsOrNests(route.Source.Address)) ||
                                     Recorder.ResolveComponents(s.Output).Any(domain => domain.Address.EqualsOrNests(route.Destination.Address)))
                    {
                        return true;
                    }
                }
                if (t != null)
                {
                    // The channel-block side needs an exact address match, either the block output
                    // as the route source or the block input as the route destination; either one
                    // alone is enough.
                    if (!t.Output.Equals(route.Source.Address))
                    {
                        if (!t.Input.Equals(route.Destination.Address))
                        {
                            continue;
                        }
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determine the freshest list of channel block connection/port pair pairs.
        /// </summary>
        /// <returns>A list of recorder connection/port pair pairs</returns>
        private Tuple<PairedIO, PairedIO>[] GetPairedIoCollection()
        {
            // SearchDisk hands back a copy taken under the service lock, so the id stays fixed for
            // the rest of this lookup even if a client selects another recorder at the same time.
            RecorderHostId recorderHostId = service.SearchDisk;
            Recorder q;
            if (recorderHostId != RecorderHostId.None)
            {
                q = ProcessSiteActivityQueue.FreeCondition.Where(candidate => candidate.RecorderHostId == recorderHostId).FirstOrDefault();
                if (q == null)
                {
                    trace.TraceEvent(
                        TraceEventType.Error,
                        0,
                        string.Format("Unable to retrieve recorder for id {0}", recorderHostId)
                    );
                    // An id that no longer matches any known recorder is logged and treated like
                    // having no selection, so callers see an empty collection and never get null.
                    return Array.Empty<Tuple<PairedIO, PairedIO>>();
                }
            }
            else
            {
                return Array.Empty<Tuple<PairedIO, PairedIO>>();
            }

            return q.GetRecorderAndChannelBlockPairedIoCollection();
        }

        /// <summary>
        /// Fired by the batcher. Walk through all changed notifications and send them to the service.
        /// </summary>
        /// <param name="notificationSources">list of objects that changed</param>
        private void ProcessNotifications(NotificationSource[] notificationSources)
        {
            // Clients are notified before the diagnostics, so the trace level has no effect on
            // delivery. The checks below run only while verbose tracing is on.
            OnRoutabilityChanged();

            if (trace.Switch.ShouldTrace(TraceEventType.Verbose))
            {
                PriroraAssert.Assert(notificationSources != null, "notificationSources is null.");
                PriroraAssert.Assert(!notificationSources.Contains(NotificationSource.Unknown),
                    string.Format("notificationSources contains value {0}.", NotificationSource.Unknown));

                trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    string.Format("Batched {0} recorder routes updates together. ", notificationSources.Length) +
                    string.Format("PerChannelBlockCountChanged: {0}, ",
                        notificationSources.Count(source => source == NotificationSource.PerChannelBlockCountChanged)) +
                    string.Format("SelectedChannelBlockIdsChanged: {0}, ",
                        notificationSources.Count(source => source == NotificationSource.SelectedChannelBlockIdsChanged)) +
                    string.Format("RouteChanged: {0}, ", notificationSources.Count(source => source == NotificationSource.RouteChanged)) +
                    string.Format("PathsConfigurationChanged: {0}.", notificationSources.Count(source => source == NotificationSource.PathsConfigurationChanged))
                );
            }
        }

        /// <summary>
        /// Determine whether a recorder route connects a monitored recorder and a memory channel.
        /// </summary>
        /// <param name="route">The route to consider.</param>
        /// <returns>True if the route connects the two.</returns>
        private bool IsRecorderRoute(Route route)
        {
            return IsRouteInUse(route);
        }
    }
}
