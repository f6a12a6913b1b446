using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using IDanteAudioSource = PRIRORA.DanteRouting.IDanteAudioSource;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    ///     A Dante routing component handler used to deregister routable channels of devices whose channels are no
    ///     longer valid.
    /// </summary>
    [Export(typeof (IDanteRoutingInitComponent))]
    internal sealed class RoutingDevicesChannelsInvalidationHandler : IDanteRoutingInitComponent, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// Registries are captured once at construction; the singletons are assumed not to be
        /// replaced later.
        /// </summary>
        private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;
        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;
        private readonly DomainServiceDirectoryManager destLookup = DomainServiceDirectoryManager.SaveReference;

        /// <summary>
        ///     Constructor
        /// </summary>
        private RoutingDevicesChannelsInvalidationHandler()
        {
        }

        private static readonly TraceSource Tracer =
            new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");

        /// <summary>
        ///     Subscribe to notifications--could have been done on construction.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            // Handlers are attached only for devices created after imports are satisfied; existing
            // devices get no channel-validity handler.
            Devices.DeviceCreated += OnDeviceCreated;
            Devices.DeviceDestroyed += OnDeviceDestroyed;
        }

        private void OnDeviceCreated(object sender, RoutingDeviceEventArgs e)
        {
            e.RoutingDevice.HasValidChannelsChanged += OnHasValidChannelsChanged;
        }

        private void OnDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
        {
            // Detaching on destruction keeps the handler from holding the device alive.
            e.RoutingDevice.HasValidChannelsChanged -= OnHasValidChannelsChanged;
        }

        /// <summary>
        ///     Deregister the channels of a device whose channels are no longer valid.
        /// </summary>
        /// <param name="sender">Device whose valid channel state has changed.</param>
        /// <param name="e">Unspecified arguments.</param>
        private void OnHasValidChannelsChanged(object sender, EventArgs e)
        {
            var device = sender as RoutingDevice;
            if (device != null)
            {
                // Only a transition to invalid channels triggers work; becoming valid again does
                // not re-register anything.
                if (device.HasValidChannels)
                    return;

                DeregisterChannels(device);
            }
        }

        /// <summary>
        ///     Remove channels belonging to the specified device that this device could no longer route.
        /// </summary>
        /// <param name="device">The device whose valid channel allocation has changed.</param>
        private void DeregisterChannels(RoutingDevice device)
        {
            Tracer.TraceEvent(
                TraceEventType.Information, 0,
                "Deregistering all routable channels associated with {0}.", device.DebugName
            );

            // Get rid of tx channels that cannot be served by this engine
            DeregisterRoutables<TxChannel, IDanteAudioSource>(
                danteIoRegistry.Sources, device.DeviceTxChannels, LookupSource);

            // Get rid of rx channels that cannot be served by this engine
            DeregisterRoutables<RxChannel, IDanteAudioDest>(
                danteIoRegistry.Dests, device.DeviceRxChannels, LookupDest);
        }

        private static void DeregisterRoutables<TChannel, TRoutable>(Registry<TRoutable> registry, DeviceChannels<TChannel> channels,
            Func<TChannel, TRoutable> lookup)
            where TChannel : SolteRen.Routing.Channel where TRoutable : class, IRoutable
        {
            // Channels with no registered routable are skipped by filtering out null lookups.
            foreach (TRoutable routable in channels.AllChannels.Select(lookup).WhereNotNull())
            {
                Tracer.TraceEvent(
                    TraceEventType.Information, 0, "Deregistering {0}.", routable);
                registry.Deregister(routable);
            }
        }

        private IDanteAudioSource LookupSource(TxChannel channel)
        {
            return audioSourceLookup.Lookup(channel);
        }

        private IDanteAudioDest LookupDest(RxChannel channel)
        {
            return destLookup.BatchBuildServer(channel);
        }
    }
}
