/*
 * Keeps routable audio sources and destinations for Dante devices registered in DanteIoRegistry
 * and announces each batch through the RegisteredRoutablesAgainstDevice event. When a device is
 * added, it subscribes to the host's RoutingChannelAssignmentsChanged event and, if the host is
 * already ready for audio routing, registers every routing-mapped input and output channel driver
 * at once. Later assignment changes pass through channelRoutables, which must resolve both channel
 * maps before the changed drivers are handed to MemoryStackToolbarProvider.ReplacePage. Device
 * removal only detaches the handler, and channelRoutables, shared by both paths, is set up in
 * HandleImportsSatisfied.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Routing;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    // Export required here since it isn't usually created explicitly
    [PartCreationPolicy(CreationPolicy.Shared)]
    [
        Export(typeof(DeviceComponentBuilder)),
        Export(typeof(IRegistersRoutablesAgainstChannelDrivers))
    ]
    internal sealed class RoutablesToChannelDriversAutoRegister : DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
    {
        /// <summary>
        /// With the level at Information, the Verbose events traced below are filtered out unless
        /// the switch level is raised.
        /// </summary>
        private static readonly SeverityTraceSource SourceSeverity =
            new SeverityTraceSource("RoutablesToChannelDriversAutoRegister", SourceLevels.Information);

        /// <summary>
        /// Shared by the initial and changed-assignment paths; it supplies the routable for each
        /// channel through BuildMethod and EditTextFile and the channel maps through
        /// ResolveOutline.
        /// </summary>
        private readonly RegistryDictionaryToolbarProvider channelRoutables =
            new RegistryDictionaryToolbarProvider();

        /// <summary>
        /// Runs only from HandleDeviceAdded when the host is ready, and raises the event even when
        /// both arrays come out empty.
        /// </summary>
        private void RegisterInitialRoutables(DanteRoutingDeviceHost danteRoutingDeviceHost)
        {
            PriroraAssert.Assert(danteRoutingDeviceHost != null, "danteRoutingDeviceHost != null");

            DanteDeviceDriver danteDeviceDriver = danteRoutingDeviceHost.DeviceDriver;

            if (danteDeviceDriver == null) // strictly speaking, this scenario should not arise
            {
                return; // since constructed components are disposed after device removal
            }

	        SourceSeverity.TraceEvent(TraceEventType.Verbose, 0,
                "Performing initial registration of routables against audio channel drivers for " +
                danteDeviceDriver.Name);

            IDanteAudioSource[] srcs;
            using (IProvidesAudioChannelDrivers srcDrivers = danteDeviceDriver.GetInputAudioChannelDrivers())
            {
                // ToDictionary throws if two drivers yield the same source or one yields null, and
                // First throws when a driver has no net components, so one such driver stops the
                // whole registration before any event is raised.
                var srcChannelMap = srcDrivers.RoutingMappedChannels.ToDictionary(GetAudioSource,
                    driver => driver.NetComponents.First());
                DanteIoRegistry.Instance.Sources.RegisterRange(srcChannelMap);
                srcs = srcChannelMap.Keys.ToArray();
            }

            IDanteAudioDest[] dests;
            using (IProvidesAudioChannelDrivers destDrivers = danteDeviceDriver.GetOutputAudioChannelDrivers())
            {
                var destChannelMap = destDrivers.RoutingMappedChannels.ToDictionary(GetAudioDest,
                    driver => driver.NetComponents.First());
                DanteIoRegistry.Instance.Dests.RegisterRange(destChannelMap);
                dests = destChannelMap.Keys.ToArray();
            }

            RaiseRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(danteDeviceDriver, srcs, dests));
        }

        /// <summary>
        /// If ResolveOutline fails, ReduceOptions is tried, and resolution is retried once only
        /// when it returns true; failing again ends the update with no trace and no event.
        /// </summary>
        private void ProcessChangedChannelAssignments(DanteRoutingDeviceHost danteRoutingDeviceHost, DanteDeviceIO[] channelDrivers)
        {
            RoutingDevice routingDevice = danteRoutingDeviceHost.RoutingDevice;

            if (!routingDevice.HasValidChannels)
            {
                return;
            }

            Dictionary<TxChannel, IDanteAudioSource> sourceMap;
            Dictionary<RxChannel, IDanteAudioDest> destMap;

            bool resolved = channelRoutables.ResolveOutline(routingDevice, out sourceMap, out destMap);
            if (!resolved)
            {
                if (channelRoutables.ReduceOptions(routingDevice))
                {
                    resolved = channelRoutables.ResolveOutline(routingDevice, out sourceMap, out destMap);
                }
            }

            if (!resolved)
            {
                return;
            }

            var danteDeviceDriver = danteRoutingDeviceHost.DeviceDriver;

            // The lookups cast each channel to TxChannel or RxChannel and index the resolved maps,
            // so a channel of another type or absent from a map throws; ToArray runs them here,
            // before the trace.
            var sources = MemoryStackToolbarProvider.ReplacePage<IDanteAudioSource>(channelDrivers,
                    PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Input,
                    DanteIoRegistry.Instance.Sources, channel => sourceMap[(TxChannel) channel])
                .ToArray();
            var dests = MemoryStackToolbarProvider.ReplacePage<IDanteAudioDest>(channelDrivers,
                    PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Output,
                    DanteIoRegistry.Instance.Dests,
                    channel => destMap[(RxChannel) channel])
                .ToArray();
            SourceSeverity.TraceEvent(TraceEventType.Verbose, 0,
                $"Processed changed routing channel assignments for {danteDeviceDriver.Name}, changed sources count: {sources.Length}, changed dests count: {dests.Length}");

            // Unlike initial registration, no event is raised when neither list changed.
            if (sources.Any() || dests.Any())
            {
                RaiseRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(danteDeviceDriver, sources, dests));
            }
        }

        /// <summary>
        /// Base handling runs first, then channelRoutables is set up through RegisterTreeNode.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            channelRoutables.RegisterTreeNode();
        }

        protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceAdded(danteDeviceDriver);

            var host = danteDeviceDriver.DanteRoutingDeviceHost;

            // Subscribing regardless of readiness means a host that is not ready yet gets its
            // routables only through later assignment-change events.
            host.RoutingChannelAssignmentsChanged += OnRoutingChannelAssignmentsChanged;

            if (host.IsReadyForAudioRouting)
            {
                RegisterInitialRoutables(host);
            }
        }

        protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceRemoved(danteDeviceDriver);

            var host = danteDeviceDriver.DanteRoutingDeviceHost;

            // Detaching stops further change processing for this host.
            host.RoutingChannelAssignmentsChanged -= OnRoutingChannelAssignmentsChanged;
        }

        private void OnRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
        {
            // The sender is cast directly, so it must be the DanteRoutingDeviceHost that raised
            // the event, or an InvalidCastException follows.
            ProcessChangedChannelAssignments((DanteRoutingDeviceHost) sender, e.ChannelDrivers);
        }

        public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;

        private void RaiseRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs args)
        {
            // The null-conditional call reads the delegate once, so raising with no subscribers
            // does nothing.
            RegisteredRoutablesAgainstDevice?.Invoke(this, args);
        }

        private IDanteAudioSource GetAudioSource(DanteDeviceIO channelDriver)
        {
            // The as cast passes null when the routing channel is not a TxChannel.
            return channelRoutables.BuildMethod(channelDriver.RoutingChannel as TxChannel);
        }

        private IDanteAudioDest GetAudioDest(DanteDeviceIO channelDriver)
        {
            // The as cast passes null when the routing channel is not an RxChannel.
            return channelRoutables.EditTextFile(channelDriver.RoutingChannel as RxChannel);
        }
    }
}
