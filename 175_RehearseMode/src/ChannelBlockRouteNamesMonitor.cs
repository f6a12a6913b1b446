/*
 * Builds display strings naming what each channel pair of the selected recorder is routed to or
 * from, and tells listeners when those lists may have changed. Changes to channel block ids, path
 * configuration, and routes added to or removed from RouteDatabase are queued as tags in a
 * Batcher. Its ProcessBatch callback raises both SourceRouteNamesChanged and
 * DestinationRouteNamesChanged once per batch. Listeners then re-read ReplacePage or UpdateStub,
 * which call GetRouteNames with the Input or Output style. Each read re-resolves the recorder and
 * scans every route against every channel pair.
 */
using System;
using PRIRORA.ConsoleIO;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RehearseMode;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace RehearseMode
{
    internal class ChannelBlockRouteNamesMonitor
    {
        private readonly OptionsTypeDriveConverter service;
        private readonly Batcher<NotificationSource> batcher;
        private const int BatchInterval = 50;

        public ChannelBlockRouteNamesMonitor(OptionsTypeDriveConverter service) {
            batcher = new Batcher<NotificationSource>(
                "ChannelBlockRouteNamesUpdateBatcher", batcherTraceSource, ProcessBatch, BatchInterval
            );

            // The field is set before any subscription, so it already holds the service when the
            // first handler can run.
            this.service = service;
            this.service.rootNames += OnChannelBlockIdsChanged;

            RehearsalEnvironment.PathsConfigurationChanged += OnPathConfigurationChanged;

            RouteDatabase.Instance.AddedRoute += OnRecorderRoutesChanged;
            RouteDatabase.Instance.RemovedRoute += OnRecorderRoutesChanged;
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "ChannelBlockRouteNamesMonitor", SourceLevels.Information
        );

        private static readonly SeverityTraceSource batcherTraceSource = new SeverityTraceSource(
            "ChannelBlockRouteNamesMonitorBatcher", SourceLevels.Information
        );

        private void OnChannelBlockIdsChanged(object sender, EventArgs e) {
            batcher.Add(NotificationSource.ChannelBlockIdsChanged);
        }

        private void OnPathConfigurationChanged(object sender, EventArgs e) {
            batcher.Add(NotificationSource.PathConfigurationChanged);
        }

        private void OnRecorderRoutesChanged(object sender, RouteEventArgs e) {
            batcher.Add(NotificationSource.RecorderRoutesChanged);
        }

        /// <summary>
        /// Input style lists routes whose source is a channel pair's output and names each route's
        /// destination.
        /// </summary>
        public string[] ReplacePage => GetRouteNames(RoutingAssignerArgs.IoStyle.Input);

        /// <summary>
        /// Output style lists routes whose destination is a channel pair's input and names each
        /// route's source.
        /// </summary>
        public string[] UpdateStub => GetRouteNames(RoutingAssignerArgs.IoStyle.Output);

        /// <summary>
        /// Returns one string per matching combination of channel pair and route, ordered by
        /// channel pair and then by route database order, so a channel routed to several places
        /// yields several entries. An unset host id, or an id with no registered recorder, yields
        /// an empty array.
        /// </summary>
        private string[] GetRouteNames(RoutingAssignerArgs.IoStyle channelIoStyle) {
            PriroraAssert.Assert(channelIoStyle != RoutingAssignerArgs.IoStyle.None, "channelIoStyle is IoStyle.None");

            RecorderHostId hostId = service.AddMethod;
            if (hostId == RecorderHostId.None) return Array.Empty<string>();

            Recorder recorder = RecorderRegistry.AllRecorders
                .Where((Recorder candidate) => candidate.RecorderHostId == hostId).FirstOrDefault();
            if (recorder == null) return Array.Empty<string>();

            Route[] all = RouteDatabase.Instance.All;
            List<string> strings = new List<string>();

            foreach (PairedIO channelPair in recorder.ChannelPairs)
            {
                PriroraAssert.Assert(channelPair != null, "channelPair is null.");

                foreach (Route route in all)
                {
                    Address channelAddress;
                    Address remoteResourceAddress;
                    Address remoteRouteMapAddress;

                    // The style decides which channel end and which route end are compared; the
                    // opposite route end supplies the displayed name.
                    if (channelIoStyle == RoutingAssignerArgs.IoStyle.Output) {
                        channelAddress = channelPair.Input;
                        remoteResourceAddress = route.Destination.Address;
                        remoteRouteMapAddress = route.Source.Address;
                    } else {
                        channelAddress = channelPair.Output;
                        remoteResourceAddress = route.Source.Address;
                        remoteRouteMapAddress = route.Destination.Address;
                    }

                    // Route ends carrying the fully masked address are skipped outright, so they
                    // never match, even a channel whose address equals it.
                    if (remoteResourceAddress.Equals(Address.FullyMasked) ||
                        !remoteResourceAddress.Equals(channelAddress)) continue;

                    var name =
                        DomainDisplayNameGenerator.BuildPhysicalDomainName(
                            remoteRouteMapAddress, true)?.DisplayDomainName();

                    // Routes whose far end has no buildable or non-blank display name are left out
                    // rather than listed without a name.
                    if (string.IsNullOrWhiteSpace(name))
                        continue;

                    // Display number for the channel's slot, read from PathNumMapViewer under the
                    // PerChan regularity.
                    var channelBlockNumber =
                        PathNumMapViewer.TheViewer.GetDisplayNumber(
                            AssignerRegularity.PerChan, channelAddress.Slot);

                    var portName = GetComponentLabel(channelAddress);

                    // For example, block number 3 with port label R and name Mic gives "3 R: Mic",
                    // and without a port label gives "3: Mic".
                    name = string.IsNullOrWhiteSpace(portName)
                        ? $"{channelBlockNumber}: {name}"
                        : $"{channelBlockNumber} {portName}: {name}";

                    strings.Add(name);
                }
            }

            return strings.ToArray();
        }

        public event EventHandler SourceRouteNamesChanged;

        private void OnSourceRouteNamesChanged() {
            SourceRouteNamesChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler DestinationRouteNamesChanged;

        private void OnDestinationRouteNamesChanged() {
            DestinationRouteNamesChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both events fire for every batch, whatever tags it holds, since each source can alter
        /// either list. Here the assertions run even when verbose tracing is off; only the count
        /// trace depends on it.
        /// </summary>
        private void ProcessBatch(NotificationSource[] notificationSources) {
            PriroraAssert.Assert(notificationSources != null, "notificationSources is null.");
            PriroraAssert.Assert(!notificationSources.Contains(NotificationSource.None),
                $"notificationSources contains value {NotificationSource.None}.");

            OnSourceRouteNamesChanged();

            OnDestinationRouteNamesChanged();

            if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose)) {
                traceSource.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    $"Batched {notificationSources.Length} route name updates together. " +
                    $"ChannelBlockIdsChanged: {notificationSources.Count(m => m == NotificationSource.ChannelBlockIdsChanged)}, " +
                    $"PathConfigurationChanged: {notificationSources.Count(m => m == NotificationSource.PathConfigurationChanged)}, " +
                    $"RecorderRoutesChanged: {notificationSources.Count(m => m == NotificationSource.RecorderRoutesChanged)}."
                );
            }
        }

        /// <summary>
        /// Returns the per-component label for a channel address, or null in three cases. These are
        /// when the IO object is not found in the destination or source registry chosen by the
        /// address style, when it has at most one label, or when the component number exceeds the
        /// label count.
        /// </summary>
        private static string GetComponentLabel(Address channelAddress) {
            PriroraAssert.Assert(channelAddress.IsComponent, "channelAddress is not component.");

            string[] collection = channelAddress.IOStyle == RoutingAssignerArgs.IoStyle.Output ?
                ((IHasLegs)DspIoRegistry.Instance.Dests.GetByAddress(channelAddress))?.FormatLabeller.ComponentLabels :
                ((IHasLegs)DspIoRegistry.Instance.Sources.GetByAddress(channelAddress))?.FormatLabeller.ComponentLabels;

            string text = null;
            // A single label is treated as no label, so single-component channels show only the
            // block number.
            if (collection != null && collection.Length > 1) {
                ushort component = channelAddress.Component;

                PriroraAssert.Assert(component > 0, "channelComponent should be 1-based.");

                // Component is 1-based: with labels L and R, component 2 selects R, while
                // component 3 leaves the text null.
                if (collection.Length >= component) {
                    text = collection[component - 1];
                }
            }

            return text;
        }

        /// <summary>
        /// None is never queued, and ProcessBatch asserts that it is absent.
        /// </summary>
        private enum NotificationSource
        {
            None,
            ChannelBlockIdsChanged,
            PathConfigurationChanged,
            RecorderRoutesChanged,
        }
    }
}
