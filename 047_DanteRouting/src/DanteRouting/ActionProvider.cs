/*
 * Watches Dante receive channels for subscription changes, waits until a destination has had no
 * further change for a fixed interval, and then passes it to a handler. It also refreshes the
 * source and destination registries for a device closed by a sample-rate change, and makes or
 * clears subscriptions on receive channels. SubscriptionTracker attaches to each destination
 * raised by its registry's registration event. Every change event pushes that destination's
 * deadline forward in a locked dictionary, and a background thread polling every 100 milliseconds
 * removes expired entries and calls the handler outside the lock. DanteSubscriptionRouter builds a
 * subscription from the source's host device name and channel name and hands a request to the
 * destination's receive channel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;
using static PRIRORA.RoutingEngine.Result;
using Channel = SolteRen.Routing.Channel;
using Subscription = SolteRen.Routing.Subscription;
using SubscriptionRequest = SolteRen.Routing.SubscriptionRequest;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Tracks changes of Dante Subscriptions and hands them on once they have settled.
    /// </summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SubscriptionTracker : IDanteRoutingInitComponent
    {
        /// <summary>
        /// Added to the DialogScopeStubLoader.ConnectWindow reading to form each destination's
        /// deadline, in the same units as that reading.
        /// </summary>
        private const UInt64 MonitorTimeout = 2000UL;

        /// <summary>
        /// Supplies the registration events and the lookup from a changed receive channel back to
        /// its destination.
        /// </summary>
        private readonly ContextFactory destRegistry;

        /// <summary>
        /// Receives each settled destination through NavigateSolution, either from the monitor
        /// thread or directly on registration.
        /// </summary>
        private readonly BitmapAttribute changeHandler;

        /// <summary>
        /// Collection of on-going monitored Dante Subscriptions indexed by Dante destination.
        /// </summary>
        /// <remarks>
        /// Value is the monitor timeout when the Dante Subscription should end.
        /// </remarks>
        private readonly Dictionary<IDanteAudioDest, UInt64> monitoredSubscriptions = new Dictionary<IDanteAudioDest, UInt64>();

        /// <summary>
        /// Create <see cref="SubscriptionTracker"/>.
        /// </summary>
        /// <param name="destRegistry">Registry of Dante destinations.</param>
        /// <param name="changeHandler">Handler of settled subscription changes.</param>
        [ImportingConstructor]
        private SubscriptionTracker(ContextFactory destRegistry, BitmapAttribute changeHandler)
        {
            this.destRegistry = destRegistry;
            this.changeHandler = changeHandler;

            // The polling thread is a background thread, so its endless loop does not keep the
            // process alive, and it runs below normal priority.
            Thread monitorThread = new Thread(MonitorSubscriptions)
            {
                Name = "DanteRouting.NetworkTracking.SubscriptionTracker", IsBackground = true, Priority = ThreadPriority.BelowNormal
            };

            // Started before the registry events are attached, so the loop is already polling when
            // the first change arrives.
            monitorThread.Start();

            StoreEventArgsStubLoader.QuoteOptions(monitorThread);

            // OnDestUnregistered is attached to parentVersion and OnDestRegistered to
            // cancelInitialized.
            destRegistry.parentVersion += OnDestUnregistered;
            destRegistry.cancelInitialized += OnDestRegistered;
        }

        /// <summary>
        ///     Trace source for all calls of <see cref="SubscriptionTracker"/>.
        /// </summary>
        private static TraceSource TraceLog => DanteRoutingTraceSource.Trace;

        private void StartMonitoringSubscriptionChanges(IDanteAudioDest destination)
        {
            TraceLog.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StartMonitoringSubscriptionChanges({0})", destination);
            // The same handler instance serves every channel, so OnSubscriptionChanged must map
            // the sender back to its destination through the registry.
            destination.RxChannel.SubscriptionChanged += OnSubscriptionChanged;
        }

        private void StopMonitoringSubscriptionChanges(IDanteAudioDest destination)
        {
            TraceLog.TraceEvent(TraceEventType.Information, 0, "SubscriptionTracker.StopMonitoringSubscriptionChanges({0})", destination);
            destination.RxChannel.SubscriptionChanged -= OnSubscriptionChanged;
        }

        private void RestartMonitorTimeout(IDanteAudioDest destination)
        {
            // Deadline example: a reading of 5000 gives 7000, and another change at a reading of
            // 6500 overwrites it with 8500, so the handler fires only after changes stop for the
            // full interval.
            UInt64 timeout = DialogScopeStubLoader.ConnectWindow + MonitorTimeout;

            // isLocked and the captured dictionary reproduce a lock statement: Exit is called on
            // the very object entered, and only if Enter actually took the lock.
            Boolean isLocked = false;
            Dictionary<IDanteAudioDest, UInt64> subscriptions = null;
            try
            {
                Monitor.Enter(subscriptions = this.monitoredSubscriptions, ref isLocked);

                // Indexer assignment adds a new destination or replaces its pending deadline, so a
                // destination never has more than one entry.
                this.monitoredSubscriptions[destination] = timeout;
            }
            finally
            {
                if (isLocked)
                {
                    Monitor.Exit(subscriptions);
                }
            }
        }

        /// <summary>
        /// Subscription tracker time to live monitor task.
        /// </summary>
        private void MonitorSubscriptions()
        {
            StoreEventArgsStubLoader.QuoteOptions();

            IDanteAudioDest[] destinationsChanged;

            while (true)
            {
                // Polls every 100 milliseconds, so a handler call may come up to that long after
                // the deadline passes.
                Thread.Sleep(100);

                lock (this.monitoredSubscriptions)
                {
                    UInt64 now = DialogScopeStubLoader.ConnectWindow;

                    // ToArray snapshots the expired keys so they can be removed from the
                    // dictionary without modifying it while it is being enumerated.
                    destinationsChanged = monitoredSubscriptions.Where(qt => qt.Value <= now).Select(qt => qt.Key).ToArray();
                    foreach (IDanteAudioDest destination in destinationsChanged)
                    {
                        this.monitoredSubscriptions.Remove(destination);
                    }
                }

                if (destinationsChanged.Length == 0)
                {
                    continue;
                }

                // The handler runs after the lock is released, so change events arriving meanwhile
                // can still reset deadlines without waiting on a slow handler.
                foreach (IDanteAudioDest destination in destinationsChanged)
                {
                    try
                    {
                        changeHandler.NavigateSolution(destination);
                    }
                    catch (Exception ex)
                    {
                        // An exception for one destination is logged with its message only and
                        // does not stop the rest of the batch or the loop.
                        TraceLog.TraceEvent(
                            TraceEventType.Error,
                            0,
                            "Encountered error handling change of subscription at {0}: {1}",
                            destination,
                            ex.Message);
                    }
                }
            }
        }

        private void OnDestRegistered(Object sender, RegistrationEventArgs<IDanteAudioDest> e)
        {
            IDanteAudioDest destination = e.Item;

            StartMonitoringSubscriptionChanges(destination);

            // When OutlineOptions.DetachBookmark returns true, the handler is called at once on
            // the thread raising the event, without waiting for the timeout and without the
            // try/catch used by the monitor loop.
            if (OutlineOptions.DetachBookmark(destination))
            {
                this.changeHandler.NavigateSolution(destination);
            }
        }

        private void OnDestUnregistered(Object sender, RegistrationEventArgs<IDanteAudioDest> e)
        {
            IDanteAudioDest destination = e.Item;

            StopMonitoringSubscriptionChanges(destination);
        }

        private void OnSubscriptionChanged(Object sender, EventArgs e)
        {
            // The sender is cast to SolteRen.Routing.RxChannel, so any other sender type throws
            // InvalidCastException; a channel the registry cannot map returns null and is ignored.
            IDanteAudioDest destination = this.destRegistry.UnregisterEditor((SolteRen.Routing.RxChannel)sender);

            if (destination == null)
            {
                return;
            }

            RestartMonitorTimeout(destination);
        }
    }

    /// <summary>
    /// Has no members of its own; everything it offers comes from NodeStreamStubLoader over
    /// IDanteRoutingInitComponent, and it is exported as one shared SymbolContextStubLoader.
    /// </summary>
    [Export(typeof(SymbolContextStubLoader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class InitComponentCollection : NodeStreamStubLoader<IDanteRoutingInitComponent>, SymbolContextStubLoader
    {
    }

    /// <summary>
    /// When a device closes because of a sample-rate change, resubmits that device's channels to
    /// the IO registry.
    /// </summary>
    [Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class ChannelRegistrationComponent : RoutingDevicesConfigComponent, IDanteRoutingInitComponent
    {
        private readonly DanteIORegistry ioRegistry;

        private readonly PageCollection sourceFactory;

        private readonly ContextFactory destRegistry;

        [ImportingConstructor]
        private ChannelRegistrationComponent(DanteIORegistry ioRegistry, PageCollection sourceFactory, ContextFactory destRegistry)
        {
            this.ioRegistry = ioRegistry;
            this.sourceFactory = sourceFactory;
            this.destRegistry = destRegistry;
        }

        /// <summary>
        /// Maps each channel of the device through the selector and passes each result to
        /// registry.QuoteOptions in turn; a device with no channels makes no calls.
        /// </summary>
        private static void UpdateRegistry<TChannel, TItem>(
            ToolbarFactoryRegistryTree<TItem> registry,
            DeviceChannels<TChannel> channels,
            Func<TChannel, TItem> selector)
            where TChannel : Channel
            where TItem : class, ImageTypeRegistryTree
        {
            foreach (TItem item in channels.AllChannels.Select(selector))
            {
                registry.QuoteOptions(item);
            }
        }

        protected override void HandleDeviceClosingDueToSampleRateChange(RoutingDevice routingDevice)
        {
            // Base handling runs first, and then the registries are refreshed for the same device.
            base.HandleDeviceClosingDueToSampleRateChange(routingDevice);

            UpdateDeviceChannels(routingDevice);
        }

        private void UpdateDeviceChannels(RoutingDevice device)
        {
            // Read once so that every transmit channel lookup uses the same device name.
            String deviceName = device.Names.ProvisionalName;

            // Sources are found by device name plus channel name, whereas destinations are found
            // by the channel object itself.
            UpdateRegistry<TxChannel, IDanteAudioSource>(
                ioRegistry.Sources,
                device.DeviceTxChannels,
                ch => sourceFactory.UnregisterEditor(deviceName, ch.Name));

            UpdateRegistry<RxChannel, IDanteAudioDest>(
                ioRegistry.Dests,
                device.DeviceRxChannels,
                ch => GetDest(ch));
        }

        private IDanteAudioDest GetDest(RxChannel channel) => destRegistry.UnregisterEditor(channel);
    }

    /// <summary>
    /// Makes and clears Dante Subscriptions between Tx Channels and Rx Channels.
    /// </summary>
    internal sealed class DanteSubscriptionRouter
    {
        public DanteSubscriptionRouter()
        {
        }

        /// <summary>
        /// One shared instance with both names null; ClearSubscription sends it to make the receive
        /// channel drop its subscription.
        /// </summary>
        private static readonly Subscription EmptySubscription = new Subscription((String)null, (String)null);

        /// <summary>
        ///     Trace source for all calls of <see cref="DanteSubscriptionRouter"/>.
        /// </summary>
        public static readonly SeverityTraceSource TraceLog = DanteRoutingTraceSource.Trace;

        /// <summary>
        /// Prepares a route (Subscription) from a Tx Channel to an Rx Channel.
        /// </summary>
        /// <param name="source">Tx Channel</param>
        /// <param name="destination">Rx Channel</param>
        public Result MakeSubscription(IDanteAudioSource source, IDanteAudioDest destination)
        {
            // CreateSubscription throws ArgumentException when the source has no host device, but
            // returns null for an empty device or channel name, which maps here to TxNotFound.
            Subscription subscription = CreateSubscription(source);
            if (subscription == null)
            {
                return TxNotFound;
            }

            // A false return from SetSubscription is reported as CodecDeviceFailed; the resulting
            // route itself is not checked here.
            if (!destination.RxChannel.SetSubscription(new SubscriptionRequest(subscription)))
            {
                TraceLog.TraceEvent(
                    TraceEventType.Error,
                    0,
                    "Failed to make subscription from {0} to {1}",
                    source,
                    destination);
                return CodecDeviceFailed;
            }

            TraceLog.TraceEvent(
                TraceEventType.Information, 0, "Queued work to make subscription from {0} to {1}", source, destination);
            // OK means only that the receive channel accepted the request, which the trace above
            // describes as queued work.
            return OK;
        }

        /// <summary>
        /// Clears the Subscription of an Rx Channel.
        /// </summary>
        /// <param name="destination">Rx Channel</param>
        public Result ClearSubscription(IDanteAudioDest destination)
        {
            // Passing an empty subscription to the Rx Channel causes it to clear its subscription.

            if (!destination.RxChannel.SetSubscription(new SubscriptionRequest(EmptySubscription)))
            {
                TraceLog.TraceEvent(
                    TraceEventType.Error, 0, "Failed to clear subscription of {0}", destination);
                // Uses the same failure code as MakeSubscription when the receive channel refuses
                // the request.
                return CodecDeviceFailed;
            }

            TraceLog.TraceEvent(TraceEventType.Information, 0, "Queued work to clear subscription of {0}", destination);
            return OK;
        }

        /// <summary>
        /// The subscription names the transmitting device by its provisional name and the channel
        /// by its own name.
        /// </summary>
        private static Subscription CreateSubscription(IDanteAudioSource source)
        {
            TxChannel channel = source.TxChannel;
            RoutingDevice device = channel.HostDevice;

            if (device == null)
            {
                throw new ArgumentException("Dante routing source specifies null host device", "source");
            }

            String deviceName = device.Names.ProvisionalName;

            // String.IsNullOrEmpty rejects both null and empty names, and each rejection is logged
            // as a warning.
            if (String.IsNullOrEmpty(deviceName))
            {
                TraceLog.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain source device name.");

                return null;
            }

            String name = channel.Name;

            if (String.IsNullOrEmpty(name))
            {
                TraceLog.TraceEvent(
                    TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", deviceName);

                return null;
            }

            return new Subscription(deviceName, name);
        }
    }
}
