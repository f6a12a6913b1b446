/*
 * Holds the Dante routing parts that react to device channel changes and those that issue
 * subscription requests. RoutingDevicesChannelsInitComponent is a shared bootstrap component built
 * on InitComponentImporter for IDanteRoutingInitComponent parts, such as
 * RoutingDevicesChannelsInvalidationHandler. When a routing device loses its valid channels, that
 * handler deregisters every source and dest mapped from the device's transmit and receive
 * channels. DanteRouterRoutingChildContext builds a subscription from a source's device and
 * channel names. It then writes that subscription, or an empty one, onto the host device of a
 * dest's receive channel.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using Channel = SolteRen.Routing.Channel;
using Subscription = SolteRen.Routing.Subscription;
using RoutingDevice = PRIRORA.DanteDotNet.Routing.RoutingDevice;
using RxChannel = PRIRORA.DanteDotNet.Routing.RxChannel;
using TxChannel = PRIRORA.DanteDotNet.Routing.TxChannel;

namespace PRIRORA.DanteRouting
{
    [Export(typeof (IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class RoutingDevicesChannelsInitComponent
        : InitComponentImporter<IDanteRoutingInitComponent>, IServerBootstrapComponent
    {
        #region Constructors

        [ImportingConstructor]
        private RoutingDevicesChannelsInitComponent()
        {
            // Traces its own construction as soon as the composition container creates it.
            TraceConstruction();
        }

        #endregion

        public void TraceConstruction()
        {
            ((IServerBootstrapComponent) this).TraceConstructionExtension();
        }
    }

    /// <summary>
    ///     Concrete implementation of <see cref="RoutingDevicesConfigComponent" />, exported as the Dante
    ///     routing init component.
    /// </summary>
    [Export(typeof (IDanteRoutingInitComponent))]
    internal sealed class RoutingDevicesChannelsInvalidationHandler : RoutingDevicesConfigComponent, IDanteRoutingInitComponent
    {
        #region Fields

        /// <summary>
        /// Shared singletons: the registry that routables are removed from, and the lookups that
        /// map channels back to routables.
        /// </summary>
        private readonly DanteIoRegistry m_DanteRegistry = DanteIoRegistry.Instance;
        private readonly AudioSourceLookup m_SourceLookup = AudioSourceLookup.Instance;
        private readonly SubscribedDestLookup m_SubsDestFinder = SubscribedDestLookup.Instance;

        #endregion

        #region Constructors

        private RoutingDevicesChannelsInvalidationHandler()
        {
        }

        #endregion

        #region Statics

        private static readonly TraceSource TRACE_SOURCE = new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");

        #endregion

        /// <summary>
        /// Maps each channel of the device to its routable with the given lookup, skips channels
        /// that have none, and deregisters the rest from the given registry.
        /// </summary>
        private static void DeregisterAll<TChannel, TRoutable>(Registry<TRoutable> registryOfRoutables,
            DeviceChannels<TChannel> danteRoutingDeviceChannels, Func<TChannel, TRoutable> lookupRoutable)
            where TChannel : Channel
            where TRoutable : class, IRoutable
        {
            PriroraAssert.Assert(registryOfRoutables != null, "registryOfRoutables != null");
            PriroraAssert.Assert(danteRoutingDeviceChannels != null, "danteRoutingDeviceChannels != null");
            PriroraAssert.Assert(lookupRoutable != null, "lookupRoutable != null");

            // For example, a device with four channels of which only two map to routables causes
            // exactly two trace lines and two Deregister calls.
            foreach (TRoutable routable in
                from channel in danteRoutingDeviceChannels.AllChannels select lookupRoutable(channel) into routable where routable != null select routable)
            {
                TRACE_SOURCE.TraceEvent(TraceEventType.Information, 0, "Deregistering {0}.", routable);

                registryOfRoutables.Deregister(routable);
            }
        }

        protected override void HandleDeviceHasValidChannelsChanged(RoutingDevice routingDevice)
        {
            // The base handler runs first in every case; deregistration follows only when the
            // device no longer has valid channels.
            base.HandleDeviceHasValidChannelsChanged(routingDevice);

            if (routingDevice.HasValidChannels)
            {
                return;
            }

            RemoveObservedRoutingDevice(routingDevice);
        }

        private void RemoveObservedRoutingDevice(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null, "routingDevice != null");

            TRACE_SOURCE.TraceEvent(TraceEventType.Information, 0, "Deregistering all routable channels associated with {0}.", routingDevice.DebugName);

            var sources = m_DanteRegistry.Sources;
            var dests = m_DanteRegistry.Dests;

            // Sources come from transmit channels and dests from receive channels, and each kind
            // uses its own lookup.
            DeregisterAll(sources, routingDevice.DeviceTxChannels, TxSourceLookup);
            DeregisterAll(dests, routingDevice.DeviceRxChannels, SubscribedRxDestLookup);
        }

        private IDanteAudioSource TxSourceLookup(TxChannel txChannel)
        {
            return m_SourceLookup.Lookup(txChannel);
        }

        private IDanteAudioDest SubscribedRxDestLookup(RxChannel rxChannel)
        {
            // Dests are found through the subscribed dest lookup rather than the audio source
            // lookup.
            return m_SubsDestFinder.Lookup(rxChannel);
        }
    }

    internal sealed class DanteRouterRoutingChildContext
    {
        #region Statics

        /// <summary>
        /// An empty subscription with null device and channel names; setting it on a receive
        /// channel is how a subscription is cleared.
        /// </summary>
        private static readonly Subscription NoSubscription = new Subscription(null, null);

        public static readonly SeverityTraceSource TRACE_SOURCE = DanteRoutingTraceSource.Trace;

        #endregion

        public Result ConnectSourceToDest(IDanteAudioSource source, IDanteAudioDest dest)
        {
            PriroraAssert.Assert(source != null, "source != null");
            PriroraAssert.Assert(dest != null, "dest != null");

            // Null here means the source's host device, device name or channel name could not be
            // found.
            Subscription subscription = GetSourceDeviceNameAndChannelName(source);

            if (subscription == null)
            {
                // Any failure to name the source is reported as SrcDoesNotExistFailure, even
                // though the source object itself exists.
                return Result.SrcDoesNotExistFailure;
            }

            Result result = CreateSubForRxChannel(dest, subscription);

            // Only QueuedForRoutingWorkAsync counts as success; any other result is logged as an
            // error.
            if (result == Result.QueuedForRoutingWorkAsync)
            {
                TRACE_SOURCE.TraceEvent(TraceEventType.Information, 0, "Queued work to make subscription from {0} to {1}", source, dest);
            }
            else
            {
                TRACE_SOURCE.TraceEvent(TraceEventType.Error, 0, "Failed to request make subscription from {0} to {1}", source, dest);
            }

            return result;
        }

        public Result DisconnectDestFromSource(IDanteAudioDest dest)
        {
            PriroraAssert.Assert(dest != null);

            Result result = CreateSubForRxChannel(dest, NoSubscription);

            if (result == Result.QueuedForRoutingWorkAsync)
            {
                TRACE_SOURCE.TraceEvent(TraceEventType.Information, 0, "Queued work to clear subscription of {0}", dest);
            }
            else
            {
                TRACE_SOURCE.TraceEvent(TraceEventType.Error, 0, "Failed to request clear subscription of {0}", dest);
            }

            return result;
        }

        /// <summary>
        /// Checks the dest, its receive channel and that channel's host device in turn. Any missing
        /// link gives InvalidRequestFailure, and the device is not touched.
        /// </summary>
        private static Result CreateSubForRxChannel(IDanteAudioDest dest, Subscription subscription)
        {
            if (dest == null)
            {
                TRACE_SOURCE.TraceEvent(TraceEventType.Error, 0, "Invalid dest");

                return Result.InvalidRequestFailure;
            }

            RxChannel rxChannel = dest.RxChannel;

            if (rxChannel == null)
            {
                TRACE_SOURCE.TraceEvent(TraceEventType.Error, 0, "Invalid rx channel for {0}", dest);

                return Result.InvalidRequestFailure;
            }

            RoutingDevice rxRoutingDevice = rxChannel.HostDevice;

            if (rxRoutingDevice == null)
            {
                TRACE_SOURCE.TraceEvent(TraceEventType.Error, 0, "Invalid host device for {0}", rxChannel);

                return Result.InvalidRequestFailure;
            }

            // The subscription is set on the receiving device and the method returns without
            // waiting, so the result only says the request was made.
            rxRoutingDevice.SetSubscription(rxChannel, subscription);

            return Result.QueuedForRoutingWorkAsync;
        }

        /// <summary>
        /// Builds the subscription that names a source from its host device's provisional name and
        /// the transmit channel name. A missing host device, an empty device name or an empty
        /// channel name each give null.
        /// </summary>
        private static Subscription GetSourceDeviceNameAndChannelName(IDanteAudioSource source)
        {
            PriroraAssert.Assert(source != null);

            TxChannel txChannel = source.TxChannel;

            PriroraAssert.Assert(txChannel != null);

            RoutingDevice txRoutingDevice = txChannel.HostDevice;

            if (txRoutingDevice == null)
            {
                TRACE_SOURCE.TraceEvent(TraceEventType.Error, 0, "Failed to obtain host device for Dante TX channel.");

                return null;
            }

            // The subscription identifies the source device by its provisional name.
            string danteDeviceName = txRoutingDevice.Names.ProvisionalName;

            if (String.IsNullOrEmpty(danteDeviceName))
            {
                TRACE_SOURCE.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain source device name.");

                return null;
            }

            string danteChannelName = txChannel.Name;

            if (String.IsNullOrEmpty(danteChannelName))
            {
                TRACE_SOURCE.TraceEvent(TraceEventType.Warning, 0, "Failed to obtain name of channel in {0}.", danteDeviceName);

                return null;
            }

            return new Subscription(danteDeviceName, danteChannelName);
        }
    }
}
