/*
 * Keeps the shared DanteIORegistry in step with each added device's routable audio sources and
 * destinations, and raises RegisteredRoutablesAgainstDevice after each pass. When a device is
 * added, it subscribes to the host's RoutingChannelAssignmentsChanged and, if the host is ready
 * for audio routing, registers one routable per routing-mapped channel from the input and output
 * channel drivers. Later assignment changes go through DirectorySiteBuilderType.ClearCommand,
 * which replaces the registrations of ios that carry a routing channel and returns the existing
 * ones for the rest. SelectionManagerBuilderType builds every routable, and removing a device only
 * unsubscribes.
 */
namespace PRIRORA.TempestDante.IODevice.Routing
{
    using System;
    using System.ComponentModel.Composition;
    using System.Linq;

    using SolteRen.Routing;

    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Routing;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.DanteRouting;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// This class registers the routable sources and destinations of the channel drivers of devices
    /// and announces them once registered.
    /// </summary>
    [Export(typeof(IRegistersRoutablesAgainstChannelDrivers)), Export(typeof(DeviceComponentBuilder))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class SelectionAttributeBuilderType : DeviceComponentBuilder, IRegistersRoutablesAgainstChannelDrivers
    {
        #region Fields
        /// <summary>
        /// The registry of already routable registered against devices.
        /// </summary>
        [Import]
        private DanteIORegistry ioRegistry;

        /// <summary>
        /// Factory whose PrintPage builds a source from a TxChannel and whose ChangeNode builds a
        /// destination from an RxChannel.
        /// </summary>
        [Import]
        private SelectionManagerBuilderType routableFactory;
        #endregion // Fields

        #region Methods

        public SelectionAttributeBuilderType()
        {
        }

        #region RegisteredRoutablesAgainstDevice Members

        /// <summary>
        /// Gets raised once the audio sources and destinations of a device have been registered, either
        /// when the device is ready for audio routing or when its routing channel assignments change.
        /// </summary>
        public event EventHandler<DeviceAudioSourcesAndDestsEventArgs> RegisteredRoutablesAgainstDevice;

        #endregion // RegisteredRoutablesAgainstDevice Members

        private void OnRegisteredRoutablesAgainstDevice(DeviceAudioSourcesAndDestsEventArgs e)
        {
            // Copies the delegate to a local so that an unsubscribe between the null check and the
            // call cannot lead to a null invocation.
            var handler = this.RegisteredRoutablesAgainstDevice;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void RegisterRoutables(DanteRoutingDeviceHost deviceHost)
        {
            // A host without a driver yet registers nothing and raises no event.
            if (deviceHost.DeviceDriver == null)
            {
                return;
            }

            var deviceDriver = deviceHost.DeviceDriver;

            IDanteAudioSource[] sources;
            using (var inputAudioDrivers = deviceDriver.GetInputAudioChannelDrivers())
            {
                // ToArray runs inside the using block because Select is lazy, so registration must
                // finish before the channel driver collection is disposed.
                sources =
                    inputAudioDrivers.RoutingMappedChannels
                                                   .Select(_ => this.RegisterSource(_))
                                                   .ToArray();
            }

            IDanteAudioDest[] dests;
            using (var outputAudioDrivers = deviceDriver.GetOutputAudioChannelDrivers())
            {
                dests =
                    outputAudioDrivers.RoutingMappedChannels
                                                    .Select(_ => this.RegisterDest(_))
                                                    .ToArray();
            }

            // Raised even when both arrays are empty, so listeners hear about every ready device
            // that has a driver.
            this.OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));            
        }

        private void ReregisterRoutables(DanteDeviceDriver deviceDriver, DanteDeviceIO[] channelDrivers)
        {
            // Output-style ios feed the source registry and Input-style ios the destination
            // registry. Ios whose new routable is already registered under another component are
            // logged and left out, so the arrays can be shorter than channelDrivers.
            var sources =
                DirectorySiteBuilderType.ClearCommand(
                    channelDrivers,
                    RoutingAssignerArgs.IoStyle.Output,
                    this.ioRegistry.Sources,
                    this.CreateSource).ToArray();

            var dests =
                DirectorySiteBuilderType.ClearCommand(
                    channelDrivers,
                    RoutingAssignerArgs.IoStyle.Input,
                    this.ioRegistry.Dests,
                    this.CreateDest).ToArray();

            this.OnRegisteredRoutablesAgainstDevice(new DeviceAudioSourcesAndDestsEventArgs(deviceDriver, sources, dests));
        }

        /// <summary>
        /// Triggered when a device is added to the parent <see cref="DeviceListing" /> to which
        /// this builder belongs.
        /// </summary>
        /// <param name="danteDeviceDriver">The device that has been added.</param>
        protected override void HandleDeviceAdded(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceAdded(danteDeviceDriver);

            var danteRoutingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
            // Subscribing before the readiness check means a later assignment change is still
            // handled, even when registration does not happen now.
            danteRoutingDeviceHost.RoutingChannelAssignmentsChanged += this.HandleRoutingChannelAssignmentsChanged;
            if (danteRoutingDeviceHost.IsReadyForAudioRouting)
            {
                this.RegisterRoutables(danteRoutingDeviceHost);
            }
        }

        /// <summary>
        /// Triggered when a device is removed from the parent <see cref="DeviceListing" /> to which
        /// this builder belongs.
        /// </summary>
        /// <param name="danteDeviceDriver">The device that has been removed.</param>
        protected override void HandleDeviceRemoved(DanteDeviceDriver danteDeviceDriver)
        {
            base.HandleDeviceRemoved(danteDeviceDriver);

            var danteRoutingDeviceHost = danteDeviceDriver.DanteRoutingDeviceHost;
            // Only the subscription is dropped; routables registered for this device stay in
            // ioRegistry.
            danteRoutingDeviceHost.RoutingChannelAssignmentsChanged -= this.HandleRoutingChannelAssignmentsChanged;
        }

        private void HandleRoutingChannelAssignmentsChanged(object sender, ChannelDriversEventArgs e)
        {
            // The sender is cast to DanteRoutingDeviceHost, the only type this handler is attached
            // to.
            this.ReregisterRoutables(((DanteRoutingDeviceHost)sender).DeviceDriver,
                                         e.ChannelDrivers);
        }

        private IDanteAudioSource RegisterSource(DanteDeviceIO deviceIo)
        {
            var registerable = this.routableFactory.PrintPage(deviceIo.RoutingChannel as TxChannel);
            // Registers against the first network component and throws if the io has none; unlike
            // ClearCommand, it deregisters nothing already at that address.
            this.ioRegistry.Sources.Register(registerable, deviceIo.NetComponents.First());

            return registerable;
        }

        private IDanteAudioDest RegisterDest(DanteDeviceIO deviceIo)
        {
            var registerable = this.routableFactory.ChangeNode(deviceIo.RoutingChannel as RxChannel);
            this.ioRegistry.Dests.Register(registerable, deviceIo.NetComponents.First());

            return registerable;
        }

        private IDanteAudioSource CreateSource(Channel channel)
        {
            // The hard cast throws InvalidCastException for a channel that is not a TxChannel,
            // whereas RegisterSource uses as.
            return this.routableFactory.PrintPage((TxChannel)channel);
        }

        private IDanteAudioDest CreateDest(Channel channel)
        {
            return this.routableFactory.ChangeNode((RxChannel)channel);
        }
        #endregion
    }
}
