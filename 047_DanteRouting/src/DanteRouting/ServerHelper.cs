/*
 * Removes a Dante device's audio sources and destinations from the registry once the device
 * reports that its channels are no longer valid. The base component calls
 * HandleDeviceHasValidChannelsChanged. After the base handling, a device that still has valid
 * channels is left alone. Otherwise its transmit channels are mapped to sources through
 * AudioSourceLookup and its receive channels to destinations through Vector.JoinCondition. Each
 * routable found is traced and then deregistered, and channels with no matching routable are
 * skipped.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Routing;
using PRIRORA.UtilsLib;

using SolteRen.Routing;
using PRIRORA.UtilsLib.Composition;
using RxChannel = PRIRORA.DanteDotNet.Routing.RxChannel;
using TxChannel = PRIRORA.DanteDotNet.Routing.TxChannel;

namespace PRIRORA.DanteRouting
{
    /// <remarks>
    ///     Deregisters the audio sources and audio destinations of Dante devices
    ///     whose channels become invalid.
    /// </remarks>
    [Export(typeof (IDanteRoutingInitComponent))]
    internal sealed class ServerHelper : RoutingDevicesConfigComponent, IDanteRoutingInitComponent
    {
        #region Constructors

        /// <summary>
        /// The constructor is private, so only MEF composition, through the Export attribute,
        /// creates instances.
        /// </summary>
        private ServerHelper() { }
        #endregion

        #region Instance Values
        /// <summary>
        /// These lookup objects are captured once, when the instance is built.
        /// </summary>
        private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;

        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;

        private readonly Vector _vector = Vector.SortStream;
        #endregion

        #region Class Values

        /// <summary>
        /// One trace source is shared by every instance.
        /// </summary>
        private static readonly TraceSource _trace
            = new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");

        #endregion

        #region Class Methods

        private static void DeregisterChannels<TChannel, TRoutable>(Registry<TRoutable> registryOfRoutables,
                                                                    DeviceChannels<TChannel> danteRoutingDeviceChannels,
                                                                    Func<TChannel, TRoutable> lookupRoutable)
            where TRoutable : class, IRoutable
            where TChannel : Channel
        {
            PriroraAssert.Assert(registryOfRoutables != null, "registryOfRoutables != null");
            PriroraAssert.Assert(danteRoutingDeviceChannels != null, "danteRoutingDeviceChannels != null");
            PriroraAssert.Assert(lookupRoutable != null, "lookupRoutable != null");

            // Each channel is looked up only as the loop reaches it. WhereNotNull drops channels
            // that have no registered routable, so those are neither traced nor deregistered.
            foreach (var routable in danteRoutingDeviceChannels.AllChannels.Select(lookupRoutable).WhereNotNull())
            {
                _trace.TraceEvent(TraceEventType.Information, 0, "Deregistering {0}.", routable);
                registryOfRoutables.Deregister(routable);
            }
        }

        #endregion

        #region RoutingDevicesConfigComponent Overrides

        protected override void HandleDeviceHasValidChannelsChanged(RoutingDevice routingDevice)
        {
            // The base handler runs first for every change, including changes back to valid.
            base.HandleDeviceHasValidChannelsChanged(routingDevice);

            // Only a change to invalid channels leads to deregistration; a change to valid
            // channels does nothing further here.
            if (routingDevice.HasValidChannels)
                return;

            DeregisterDeviceChannels(routingDevice);
        }

        #endregion

        #region Instance Methods

        private void DeregisterDeviceChannels(RoutingDevice routingDevice)
        {
            PriroraAssert.Assert(routingDevice != null, "routingDevice != null");

            _trace.TraceEvent(TraceEventType.Information, 0,
                             "Deregistering all routable channels associated with {0}.",
                             routingDevice.DebugName);

            // Sources are deregistered before destinations; each pass uses its own registry and
            // lookup.
            DeregisterChannels(danteIoRegistry.Sources, routingDevice.DeviceTxChannels, LookupAudioSource);
            DeregisterChannels(danteIoRegistry.Dests, routingDevice.DeviceRxChannels, LookupAudioDest);
        }

        private IDanteAudioSource LookupAudioSource(TxChannel channel)
        {
            return audioSourceLookup.Lookup(channel);
        }

        private IDanteAudioDest LookupAudioDest(RxChannel channel)
        {
            // Receive channels are resolved through the Vector obtained from Vector.SortStream,
            // while transmit channels go through AudioSourceLookup.
            return _vector.JoinCondition(channel);
        }

        #endregion
    }
}
