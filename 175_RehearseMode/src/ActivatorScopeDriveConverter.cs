/*
 * Watches routing, channel-block selection, per-channel block counts and path configuration, and
 * turns bursts of those changes into single RoutabilityChanged notifications. Each event handler
 * only queues a NotificationSource tag in a Batcher, which later hands the queued tags to
 * ProcessBatch as an array. ProcessBatch raises the event once per batch and can trace counts per
 * tag kind. Listeners then re-read QuoteActivity, which filters every route in RouteDatabase
 * against the selected recorder's paired inputs and outputs, or DisposeStream for those pairs
 * directly. Each read resolves the recorder afresh from service.AddMethod.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Diagnostics;
using System.Linq;

namespace RehearseMode
{
    internal class RecorderRoutabilityMonitor
    {
        private readonly OptionsTypeDriveConverter service;
        private readonly Batcher<NotificationSource> batcher;
        /// <summary>
        /// Interval value handed to the Batcher together with ProcessBatch as its callback.
        /// </summary>
        private const int BatchInterval = 50;

        public RecorderRoutabilityMonitor(OptionsTypeDriveConverter service) {
            batcher = new Batcher<NotificationSource>(
                "RecorderRoutabilityChangedNotificationBatcher", batcherTraceSource, ProcessBatch, BatchInterval);
            service.rootNames += OnSelectedChannelBlockIdsChanged;
            Router.Instance.RoutingServer.RouteMade += OnRouteChanged;
            Router.Instance.RoutingServer.RouteUnmade += OnRouteChanged;
            RecorderRoutingManager.Instance.PerChannelBlockCountChanged += OnPerChannelBlockCountChanged;
            RehearsalEnvironment.PathsConfigurationChanged += OnPathsConfigurationChanged;
            // The service field is assigned after subscribing, so a handler that read it before
            // the constructor finished would see null; the handlers shown here only queue data.
            this.service = service;
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "RecorderRoutabilityMonitor", SourceLevels.Information);

        private static readonly SeverityTraceSource batcherTraceSource = new SeverityTraceSource(
            "RecorderRoutabilityMonitorBatcher", SourceLevels.Information);

        /// <summary>
        /// Routes are tested one at a time, and each test rebuilds the paired IO collection. An
        /// unset or unknown recorder host therefore yields an empty array.
        /// </summary>
        public Route[] QuoteActivity => RouteDatabase.Instance.All.Where(IsRoutable).ToArray();

        /// <summary>
        /// Empty when no recorder host is selected or when the selected id matches no registered
        /// recorder.
        /// </summary>
        public Tuple<PairedIO, PairedIO>[] DisposeStream => GetPairedIoCollection();

        public event EventHandler RoutabilityChanged;

        private void OnRoutabilityChanged() {
            RoutabilityChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnSelectedChannelBlockIdsChanged(object sender, EventArgs e) {
            batcher.Add(NotificationSource.SelectedChannelBlockIdsChanged);
        }

        private void OnRouteChanged(object sender, RouteEventArgs e) {
            batcher.Add(NotificationSource.RouteChanged);
        }

        private void OnPerChannelBlockCountChanged(object sender, IntValueEventArgs e) {
            batcher.Add(NotificationSource.PerChannelBlockCountChanged);
        }

        private void OnPathsConfigurationChanged(object sender, EventArgs e) {
            batcher.Add(NotificationSource.PathsConfigurationChanged);
        }

        /// <summary>
        /// A route counts as a recorder route if any pair matches on either end. For the first item
        /// of a pair, the comparison goes through the recorder's resolved component domains and
        /// also accepts nesting addresses. For the second item, only exact address equality counts:
        /// its output is compared with the route source and its input with the route destination.
        /// </summary>
        private bool IsRecorderRoute(Route route) {
            foreach (Tuple<PairedIO, PairedIO> pairedIOs in this.GetPairedIoCollection())
            {
                PairedIO item = pairedIOs.Item1;
                PairedIO item2 = pairedIOs.Item2;

                if (item != null &&
                    (Recorder.ResolveComponents(item.Input).Any((Domain domain) => domain.Address.EqualsOrNests(route.Source.Address)) ||
                    Recorder.ResolveComponents(item.Output).Any((Domain domain) => domain.Address.EqualsOrNests(route.Destination.Address))))
                {
                    return true;
                }

                if (item2 != null &&
                    (item2.Output.Equals(route.Source.Address) ||
                    item2.Input.Equals(route.Destination.Address)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks up the recorder whose host id equals the selected one; FirstOrDefault means the
        /// first registered match wins if there are several. A None id returns an empty array
        /// without tracing, while an id that matches no recorder is traced as an error before
        /// returning empty.
        /// </summary>
        private Tuple<PairedIO, PairedIO>[] GetPairedIoCollection() {
            RecorderHostId hostId = service.AddMethod;

            Recorder recorder;
            if (hostId != RecorderHostId.None)
            {
                recorder = RecorderRegistry.AllRecorders
                    .Where((Recorder candidate) => candidate.RecorderHostId == hostId).FirstOrDefault();

                if (recorder == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $"Unable to retrieve recorder for id {hostId}");
                    return Array.Empty<Tuple<PairedIO, PairedIO>>();
                }
            }
            else
            {
                return Array.Empty<Tuple<PairedIO, PairedIO>>();
            }

            return recorder.GetRecorderAndChannelBlockPairedIoCollection();
        }

        /// <summary>
        /// Raises RoutabilityChanged once, however many tags arrived and of whatever kind, because
        /// every source leads listeners to re-query the same properties. The assertions and
        /// per-kind counts run only when verbose tracing is enabled, so they are skipped otherwise.
        /// </summary>
        private void ProcessBatch(NotificationSource[] notificationSources) {
            OnRoutabilityChanged();

            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose)) {
                PriroraAssert.Assert(notificationSources != null, "notificationSources is null.");
                PriroraAssert.Assert(!notificationSources.Contains(NotificationSource.None),
                    $"notificationSources contains value {NotificationSource.None}.");

                traceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    $"Batched {notificationSources.Length} recorder routes updates together. " +
                    $"PerChannelBlockCountChanged: {notificationSources.Count(m => m == NotificationSource.PerChannelBlockCountChanged)}, " +
                    $"SelectedChannelBlockIdsChanged: {notificationSources.Count(m => m == NotificationSource.SelectedChannelBlockIdsChanged)}, " +
                    $"RouteChanged: {notificationSources.Count(m => m == NotificationSource.RouteChanged)}, " +
                    $"PathsConfigurationChanged: {notificationSources.Count(m => m == NotificationSource.PathsConfigurationChanged)}."
                );
            }
        }

        private bool IsRoutable(Route route) {
            return this.IsRecorderRoute(route);
        }

        /// <summary>
        /// None is never queued by any handler, and ProcessBatch asserts that it does not appear.
        /// </summary>
        private enum NotificationSource
        {
            None,
            SelectedChannelBlockIdsChanged,
            PerChannelBlockCountChanged,
            RouteChanged,
            PathsConfigurationChanged,
        }
    }
}
