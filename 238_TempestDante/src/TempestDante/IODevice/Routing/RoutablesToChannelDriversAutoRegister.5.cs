/*
 * Registers each Dante device's routing-mapped audio channels as sources and destinations in a
 * shared IO registry, and announces each batch through the RegisteredRoutablesAgainstDevice event.
 * When a device is added, the class subscribes to its host's channel-assignment changes. If the
 * host is already ready for routing, it also maps input channel drivers to sources and output
 * channel drivers to destinations, registering each against its first network component. Later
 * assignment changes go through ProcessChangedChannelAssignments, which can build routing objects
 * first and raises the event only when it finds something. Removing a device unsubscribes from its
 * host.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.IO;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing;
using DanteNetRouting = PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// MEF keeps one shared instance and exports it under both contracts, so device building and
    /// event subscribers see the same object and the same registrations.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (DeviceComponentBuilder))]
    [Export(typeof (IRegistersRoutablesAgainstChannelDrivers))]
    internal sealed class RoutablesToChannelDriversAutoRegister : DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
    {
        #region statics

        private static readonly SeverityTraceSource Tracer
            = new SeverityTraceSource("RoutablesToChannelDriversAutoRegister", SourceLevels.Information);

        #endregion

        /// <summary>
        /// This field and the two imports below are null until MEF composition fills them, and both
        /// registration paths use them.
        /// </summary>
        [Import] private DanteIORegistry ioRegistry;

        [Import] private ILooksUpAudioRoutablesByChannel routableLookup;

        [Import] private IBuildsAudioRoutables routableBuilder;

        #region IRegistersRoutablesAgainstChannelDrivers Members

        public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;

        #endregion

        /// <summary>
        /// Returns with no registration and no event when the host has no driver. Otherwise it
        /// registers input channels as sources and output channels as destinations, then raises one
        /// event carrying both arrays.
        /// </summary>
        private void PerformInitialRegistration(DanteRoutingDeviceHost deviceHost)
        {
            DanteDeviceDriver deviceDriver = deviceHost.DeviceDriver;
            if (deviceDriver == null)
            {
                return;
            }

            Tracer.TraceEvent(TraceEventType.Information, 0,
                "Performing initial registration of routables against audio channel drivers for " +
                deviceDriver.Name);

            IDanteAudioSource[] sources;
            IDanteAudioDest[] dests;
            using (IProvidesAudioChannelDrivers inputDrivers = deviceDriver.GetInputAudioChannelDrivers())
            {
                // ToDictionary throws if two channels resolve to the same source, and First throws
                // if a channel has no network component. So each mapped channel needs a distinct
                // routable and at least one component.
                Dictionary<IDanteAudioSource, PRIRORA.SolraLor.Domains.Component> sourceComponents
                    = inputDrivers.RoutingMappedChannels.ToDictionary(LookupAudioSource,
                                                                      io => io.NetComponents.First());

                ioRegistry.Sources.RegisterRange(sourceComponents);
                // The keys are copied to an array before the using block disposes the
                // channel-driver provider.
                sources = sourceComponents.Keys.ToArray();
            }

            using (IProvidesAudioChannelDrivers outputDrivers = deviceDriver.GetOutputAudioChannelDrivers())
            {
                Dictionary<IDanteAudioDest, PRIRORA.SolraLor.Domains.Component> destComponents
                    = outputDrivers.RoutingMappedChannels.ToDictionary(LookupAudioDest,
                                                                       io => io.NetComponents.First());

                ioRegistry.Dests.RegisterRange(destComponents);
                dests = destComponents.Keys.ToArray();
            }

            OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
        }

        /// <summary>
        /// Sources come from drivers of style ReceivesAnalogIo and destinations from SendsAnalogIo.
        /// Each set is joined against its registry and looked up by channel.
        /// </summary>
        private void ProcessChangedChannelAssignments(DanteRoutingDeviceHost deviceHost, DanteDeviceIO[] channelDrivers)
        {
            var routingDevice = deviceHost.RoutingDevice;
            // The update is skipped only when the device has valid channels, no routables have
            // been built for it yet, and building them fails. A device without valid channels
            // falls through and is still processed.
            if (routingDevice.HasValidChannels && !routableBuilder.HasBuiltAudioRoutablesForDevice(routingDevice) && !routableBuilder.TryBuildRoutingObjects(routingDevice))
            {
                return;
            }

            DanteDeviceDriver deviceDriver = deviceHost.DeviceDriver;
            var sources = TemplateListMemoryResolver.JoinDirectory(channelDrivers, IoStyle.ReceivesAnalogIo, ioRegistry.Sources, LookupAudioSourceByChannel).ToArray();
            var dests = TemplateListMemoryResolver.JoinDirectory(channelDrivers, IoStyle.SendsAnalogIo, ioRegistry.Dests, LookupAudioDestByChannel).ToArray();
            Tracer.TraceEvent(TraceEventType.Information, 0,
                "Processed changed routing channel assignments for " +
                deviceDriver.Name +
                ", changed sources count: " + sources.Length + ", changed dests count: " + dests.Length);

            // No event is raised when both arrays are empty, but 0 sources and 2 destinations
            // still raises it.
            if (sources.Any() || dests.Any())
            {
                OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
            }
        }

        protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceAdded(danteDeviceDriver);

            DanteRoutingDeviceHost deviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
            // The handler is subscribed whatever the readiness, so assignment changes are handled
            // even when the initial registration below is skipped.
            deviceHost.RoutingChannelAssignmentsChanged += OnRoutingChannelAssignmentsChanged;
            if (deviceHost.IsReadyForAudioRouting)
            {
                PerformInitialRegistration(deviceHost);
            }
        }

        protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceRemoved(danteDeviceDriver);
            // Removing the same method group detaches the handler added in HandleDeviceAdded. This
            // code leaves the registry entries as they are.
            danteDeviceDriver.DanteRoutingDeviceHost.RoutingChannelAssignmentsChanged -= OnRoutingChannelAssignmentsChanged;
        }

        private void OnRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
        {
            // The cast throws InvalidCastException if the event comes from anything other than a
            // DanteRoutingDeviceHost.
            ProcessChangedChannelAssignments((DanteRoutingDeviceHost)sender, e.ChannelDrivers);
        }

        private void OnRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs e)
        {
            // Copying the delegate to a local avoids a null call if the last subscriber detaches
            // between the check and the invoke.
            EventHandler<DeviceAudioSourcesAndDestsEventArgs> handler = RegisteredRoutablesAgainstDevice;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        #region anon types

        private IDanteAudioSource LookupAudioSource(DanteDeviceIO deviceIO)
        {
            // The as cast yields null when the routing channel is not a TxChannel, and that null
            // is passed to the lookup unchanged.
            return routableLookup.LookupAudioSource(deviceIO.RoutingChannel as DanteNetRouting.TxChannel);
        }

        private IDanteAudioDest LookupAudioDest(DanteDeviceIO deviceIO)
        {
            return routableLookup.LookupAudioDest(deviceIO.RoutingChannel as DanteNetRouting.RxChannel);
        }

        private IDanteAudioSource LookupAudioSourceByChannel(SolteRen.Routing.Channel channel)
        {
            // The cast goes through object, so it throws InvalidCastException at runtime when the
            // channel is not a TxChannel.
            return routableLookup.LookupAudioSource((DanteNetRouting.TxChannel)(object)channel);
        }

        private IDanteAudioDest LookupAudioDestByChannel(SolteRen.Routing.Channel channel)
        {
            // As above, this throws InvalidCastException when the channel is not an RxChannel.
            return routableLookup.LookupAudioDest((DanteNetRouting.RxChannel)(object)channel);
        }

        #endregion
    }
}
