/*
 * Sets up two composition parts for Dante routing. The first is a shared bootstrap importer that
 * gathers every exported IDanteRoutingInitComponent. The second is one such component, which drops
 * routables once a device stops having valid channels. After composition it listens for device
 * creation and destruction, and attaches or detaches a per-device channel-validity handler. When a
 * device reports that it has no valid channels, the component looks up the routables for the
 * device's TX and RX channels and deregisters them from the shared source and destination
 * registries.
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
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// The Shared creation policy makes the container build a single importer, which is exported as
    /// a bootstrap component.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DanteRoutingInitComponentImporter : InitComponentImporter<IDanteRoutingInitComponent>,
        IServerBootstrapComponent
    {
        /// <summary>
        /// The container calls this private constructor, which records the construction through the
        /// tracing extension.
        /// </summary>
        [ImportingConstructor]
        private DanteRoutingInitComponentImporter()
        {
            TraceConstruction();
        }

        #region implementation of IServerBootstrapComponent

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        #endregion
    }

    [Export(typeof(IDanteRoutingInitComponent))]
    internal sealed class RoutingDevicesChannelsInvalidationHandler : IDanteRoutingInitComponent,
        IPartImportsSatisfiedNotification
    {
        private static readonly TraceSource Trace =
            new SeverityTraceSource("DanteRouting.RoutingDevicesChannelsInvalidationHandler");

        /// <summary>
        /// All three lookups are singletons captured when the component is created. Sources and
        /// dests registered elsewhere are visible here.
        /// </summary>
        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;
        private readonly AudioSourceLookup audioSourceLookup = AudioSourceLookup.Instance;
        private readonly FileServiceDriveConverter audioDestLookup = FileServiceDriveConverter.QuoteActivity;

        /// <summary>
        /// Being private, this constructor can only be reached through composition via the Export
        /// attribute.
        /// </summary>
        private RoutingDevicesChannelsInvalidationHandler()
        {
        }

        #region Implementation of IPartImportsSatisfiedNotification

        /// <summary>
        /// Device events are hooked only after composition completes, so the registry and lookups
        /// are ready before any handler can run.
        /// </summary>
        void IPartImportsSatisfiedNotification.OnImportsSatisfied()
        {
            Devices.DeviceCreated += HandleDeviceCreated;
            Devices.DeviceDestroyed += HandleDeviceDestroyed;
        }

        #endregion

        /// <summary>
        /// Each device gets its own subscription to HasValidChannelsChanged, so changes are
        /// observed only on devices created after the hook.
        /// </summary>
        private void HandleDeviceCreated(object sender, RoutingDeviceEventArgs e)
        {
            e.RoutingDevice.HasValidChannelsChanged += HasValidChannelsHandler;
        }

        /// <summary>
        /// Detaching on destruction stops this component from holding a handler on a device that is
        /// gone.
        /// </summary>
        private void HandleDeviceDestroyed(object sender, RoutingDeviceEventArgs e)
        {
            e.RoutingDevice.HasValidChannelsChanged -= HasValidChannelsHandler;
        }

        /// <summary>
        /// The handler acts only when the sender is a RoutingDevice whose channels have become
        /// invalid. A change back to valid does nothing.
        /// </summary>
        private void HasValidChannelsHandler(object sender, EventArgs e)
        {
            if (sender is RoutingDevice routingDevice)
            {
                if (routingDevice.HasValidChannels)
                {
                    return;
                }

                Deregister(routingDevice);
            }
        }

        /// <summary>
        /// Sources are deregistered from TX channels first, then dests from RX channels.
        /// </summary>
        private void Deregister(RoutingDevice routingDevice)
        {
            Trace.TraceEvent(
                TraceEventType.Information, 0, "Deregistering all routable channels associated with {0}.",
                routingDevice.DebugName);

            DeregisterAll(this.ioRegistry.Sources, routingDevice.DeviceTxChannels, LookupSource);
            DeregisterAll(this.ioRegistry.Dests, routingDevice.DeviceRxChannels, LookupDest);
        }

        /// <summary>
        /// Each channel is mapped to its routable through the lookup. Channels with no known
        /// routable yield null and are skipped, so only registered routables are deregistered.
        /// </summary>
        private static void DeregisterAll<TChannel, TRoutable>(
            Registry<TRoutable> registry, DeviceChannels<TChannel> channels, Func<TChannel, TRoutable> lookup)
            where TChannel : SolteRen.Routing.Channel
            where TRoutable : class, IRoutable
        {
            foreach (var routable in channels.AllChannels.Select(lookup).WhereNotNull())
            {
                Trace.TraceEvent(
                    TraceEventType.Information, 0, "Deregistering {0}.", routable);

                registry.Deregister(routable);
            }
        }

        private IDanteAudioSource LookupSource(TxChannel txChannel)
        {
            return this.audioSourceLookup.Lookup(txChannel);
        }

        private IDanteAudioDest LookupDest(RxChannel rxChannel)
        {
            return this.audioDestLookup.DisposeGroup(rxChannel);
        }
    }
}
