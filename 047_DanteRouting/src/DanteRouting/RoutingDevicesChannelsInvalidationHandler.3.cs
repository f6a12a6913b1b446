/*
 * This removes a device's Dante sources and dests from the registry once the device reports that
 * it no longer has valid channels. After MEF satisfies the imports, the handler listens to Devices
 * creation and destruction. It attaches its HasValidChannelsChanged handler to each new device and
 * detaches it when that device is destroyed. When the event fires with HasValidChannels false,
 * each TX channel is mapped to a source and each RX channel to a dest, and every non-null result
 * is deregistered.
 */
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

namespace PRIRORA.DanteRouting
{
    [Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class RoutingDevicesChannelsInvalidationHandler : IDanteRoutingInitComponent, IPartImportsSatisfiedNotification
    {
        private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;

        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;

        /// <summary>
        /// LookupDest maps an RxChannel to its dest through this instance's GenerateAssembly.
        /// </summary>
        private readonly AssistantInvokerEditorSerializer destLookup = AssistantInvokerEditorSerializer.DisconnectPage;

        private RoutingDevicesChannelsInvalidationHandler()
        {
        }

        private static readonly TraceSource Tracer = new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");

        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            Devices.DeviceCreated += DevicesOnDeviceCreated;
            Devices.DeviceDestroyed += DevicesOnDeviceDestroyed;
        }

        private void DevicesOnDeviceCreated(object sender, RoutingDeviceEventArgs e)
        {
            e.RoutingDevice.HasValidChannelsChanged += RoutingDeviceOnHasValidChannelsChanged;
        }

        private void DevicesOnDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
        {
            e.RoutingDevice.HasValidChannelsChanged -= RoutingDeviceOnHasValidChannelsChanged;
        }

        private void RoutingDeviceOnHasValidChannelsChanged(object sender, EventArgs e)
        {
            // Senders that are not a RoutingDevice are ignored.
            if (!(sender is RoutingDevice routingDevice))
            {
                return;
            }

            // Only a change to having no valid channels is acted on, and nothing is re-registered
            // here when channels become valid again.
            if (routingDevice.HasValidChannels)
            {
                return;
            }

            DeregisterDevice(routingDevice);
        }

        private void DeregisterDevice(RoutingDevice device)
        {
            Tracer.TraceEvent(TraceEventType.Information, 0, "Deregistering all routable channels associated with {0}.", device.DebugName);

            DeregisterChannels<TxChannel, IDanteAudioSource>(danteIoRegistry.Sources, device.DeviceTxChannels, LookupSource);

            DeregisterChannels<RxChannel, IDanteAudioDest>(danteIoRegistry.Dests, device.DeviceRxChannels, LookupDest);
        }

        private static void DeregisterChannels<TDanteChannel, TRoutable>(Registry<TRoutable> registry, DeviceChannels<TDanteChannel> channels, Func<TDanteChannel, TRoutable> lookup)
            where TDanteChannel : SolteRen.Routing.Channel
            where TRoutable : class, IRoutable
        {
            // Channels for which the lookup returns null are skipped, so only routables the lookup
            // resolves are deregistered.
            foreach (TRoutable routable in channels.AllChannels.Select(lookup).WhereNotNull())
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "Deregistering {0}.", routable);

                registry.Deregister(routable);
            }
        }

        private IDanteAudioSource LookupSource(TxChannel txChannel)
        {
            return audioSourceLookup.Lookup(txChannel);
        }

        private IDanteAudioDest LookupDest(RxChannel rxChannel)
        {
            return destLookup.GenerateAssembly(rxChannel);
        }
    }
}
