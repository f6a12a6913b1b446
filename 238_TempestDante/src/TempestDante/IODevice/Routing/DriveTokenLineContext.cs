/*
 * Keeps the Dante I/O registry's sources and destinations in step with each Dante device's audio
 * channel drivers, and announces what it registered. When a device is added, it subscribes to that
 * device's channel-assignment changes and, if the device is already ready for audio routing,
 * registers one routable per routing-mapped input and output channel. Later assignment changes go
 * through ProcessChangedChannelAssignments, which replaces registry entries and raises
 * RegisteredRoutablesAgainstDevice only when something changed. Every routable is built by one
 * AspectEditorLineContext, primed in HandleImportsSatisfied.
 */
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.UtilsLib;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.TempestDante.IODevice.Routing
{
    /// <summary>
    /// This class is responsible for auto-registering dynamic/static Dante routables against Dante channel drivers
    /// (which manage Dante native audio channels).
    ///
    /// This class is designed to be a 1x instance per Dante IO model, however it is not enforced (and in order to
    /// facilitate that would not be very practical).
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof (IRegistersRoutablesAgainstChannelDrivers))]
    [Export(typeof (DeviceComponentBuilder))]
    internal sealed class DriveTokenLineContext : DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
    {
        /// <summary>
        /// The level is Information, so the Verbose events traced below are dropped unless the
        /// switch level is raised.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("RoutablesToChannelDriversAutoRegister", SourceLevels.Information);
        /// <summary>
        /// Shared by all devices; every routable getter at the end of the class goes through it.
        /// </summary>
        private readonly AspectEditorLineContext routableFactory = new AspectEditorLineContext();

        #region Processing external changes

        /// <summary>
        /// A device host without a driver is skipped silently; otherwise each registered source and
        /// destination is keyed to its channel's first net component, and the event carries
        /// everything registered for the device.
        /// </summary>
        private void RegisterRoutables(DanteRoutingDeviceHost danteRoutingDeviceHost)
        {
            PriroraAssert.Assert(danteRoutingDeviceHost != null, "danteRoutingDeviceHost != null");
            var deviceDriver = danteRoutingDeviceHost.DeviceDriver;
            if (deviceDriver == null)
            {
                return;
            }

            trace.TraceEvent(TraceEventType.Verbose, 0, "Performing initial registration of routables against audio channel drivers for " + deviceDriver.Name);

            IDanteAudioSource[] sources;
            using (var channelDrivers = deviceDriver.GetInputAudioChannelDrivers())
            {
                // ToDictionary throws if two channels yield the same source, and First throws for
                // a channel with no net components; the keys are copied out while the channel
                // drivers are still inside the using block.
                var sourceComponents = channelDrivers.RoutingMappedChannels.ToDictionary(GetAudioSource, channel => channel.NetComponents.First());
                DanteIoRegistry.Instance.Sources.RegisterRange(sourceComponents);
                sources = sourceComponents
                    .Keys
                    .ToArray();
            }

            IDanteAudioDest[] dests;
            using (var channelDrivers = deviceDriver.GetOutputAudioChannelDrivers())
            {
                var destComponents = channelDrivers.RoutingMappedChannels.ToDictionary(GetAudioDest, channel => channel.NetComponents.First());
                DanteIoRegistry.Instance.Dests.RegisterRange(destComponents);
                dests = destComponents
                    .Keys
                    .ToArray();
            }

            OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
        }

        /// <summary>
        /// With valid channels, work goes on only if SaveReference returns true or, failing that,
        /// UncheckQueue does; UncheckQueue is not called once SaveReference succeeds. A device
        /// without valid channels skips this check and is always processed.
        /// </summary>
        private void ProcessChangedChannelAssignments(DanteRoutingDeviceHost danteRoutingDeviceHost, DanteDeviceIO[] channelDrivers)
        {
            var routingDevice = danteRoutingDeviceHost.RoutingDevice;
            if (routingDevice.HasValidChannels)
            {
                if (!this.routableFactory.SaveReference(routingDevice) && !this.routableFactory.UncheckQueue(routingDevice))
                {
                    return;
                }
            }

            var deviceDriver = danteRoutingDeviceHost.DeviceDriver;
            // ToArray materializes each result, so the lengths traced and the arrays handed to the
            // event are the same items.
            var changedSources = TeltanexStreamLineContext
                .ReplaceDomain(channelDrivers, RoutingAssignerArgs.IoStyle.Source, DanteIoRegistry.Instance.Sources, GetAudioSourceForChannel)
                .ToArray();
            var changedDests = TeltanexStreamLineContext
                .ReplaceDomain(channelDrivers, RoutingAssignerArgs.IoStyle.Dest, DanteIoRegistry.Instance.Dests, GetAudioDestForChannel)
                .ToArray();

            trace.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("Processed changed routing channel assignments for {0}, changed sources count: {1}, changed dests count: {2}",
                    deviceDriver.Name, changedSources.Length, changedDests.Length));

            // No event is raised when neither sources nor destinations changed.
            if (changedSources.Any() || changedDests.Any())
            {
                OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, changedSources, changedDests));
            }
        }

        #endregion

        #region Overrides from ExportsDeviceComponentBuilder

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            this.routableFactory.BatchBuildServer();
        }

        protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceAdded(danteDeviceDriver);

            var danteRoutingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
            // Subscribing before the readiness check means assignment changes are still heard for
            // a device not yet ready for routing.
            danteRoutingDeviceHost.RoutingChannelAssignmentsChanged += OnRoutingChannelAssignmentsChanged;

            if (danteRoutingDeviceHost.IsReadyForAudioRouting)
            {
                RegisterRoutables(danteRoutingDeviceHost);
            }
        }

        protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceRemoved(danteDeviceDriver);

            // Only the subscription is removed; nothing here takes the device's routables out of
            // the registry.
            danteDeviceDriver.DanteRoutingDeviceHost.RoutingChannelAssignmentsChanged -= OnRoutingChannelAssignmentsChanged;
        }

        private void OnRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
        {
            // The cast throws if the event comes from anything other than a
            // DanteRoutingDeviceHost.
            DanteRoutingDeviceHost routingDeviceHost = (DanteRoutingDeviceHost)sender;
            this.ProcessChangedChannelAssignments(routingDeviceHost, e.ChannelDrivers);
        }

        #endregion

        #region Public events

        public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;

        private void OnRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs e)
        {
            this.RegisteredRoutablesAgainstDevice?.Invoke(this, e);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The as-casts here hand the factory null when the routing channel is not a TxChannel or
        /// RxChannel, whereas the two channel-based getters below use direct casts that throw
        /// instead.
        /// </summary>
        private IDanteAudioSource GetAudioSource(DanteDeviceIO channelDriver) => this.routableFactory.DetachPackage(channelDriver.RoutingChannel as TxChannel);

        private IDanteAudioDest GetAudioDest(DanteDeviceIO channelDriver) => this.routableFactory.ShowSymbol(channelDriver.RoutingChannel as RxChannel);

        private IDanteAudioSource GetAudioSourceForChannel(SolteRen.Routing.Channel channel) => this.routableFactory.DetachPackage((TxChannel)channel);

        private IDanteAudioDest GetAudioDestForChannel(SolteRen.Routing.Channel channel) => this.routableFactory.ShowSymbol((RxChannel)channel);

        #endregion
    }
}
