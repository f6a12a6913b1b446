namespace PRIRORA.RouterCard
{
    using System;
    using System.Linq;

    using PRIRORA.IODevice;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.Madi;
    using PRIRORA.NetworkTypes;
    using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RoutingEngine.Streaming;

    /// <summary>
    /// IO builder base for madi i/o cards.
    /// </summary>
    internal abstract class MadiDeviceIOBuilder :
        DeviceIOBuilder
    {
        /// <summary>
        /// Microcontroller environment that owns the builder.
        /// </summary>
        private IEnvironment environment;

        /// <summary>
        /// Initialises a new instance of the <see cref="MadiDeviceIOBuilder"/> class.
        /// </summary>
        /// <param name="environment">Microcontroller environment.</param>
        protected MadiDeviceIOBuilder(IEnvironment environment)
        {
            this.environment = environment;
        }

        /// <summary>
        /// Gets the control signals for the device I/O.
        /// </summary>
        public abstract Signals ControlSignals { get; }

        /// <summary>
        /// Gets the type ID for the device I/O.
        /// </summary>
        public abstract ushort TypeId { get; }

        /// <summary>
        /// Gets the number of summing bits in the device I/O.
        /// </summary>
        public abstract uint SummingCount { get; }

        /// <summary>
        /// Gets the system ID for the device I/O.
        /// </summary>
        /// <param name="ioStyle">The I/O style.</param>
        /// <returns>The system ID.</returns>
        protected abstract int 
            GetSystemId(RoutingAssignerArgs.IoStyle ioStyle);

        /// <summary>
        /// Builds the device I/O(s) for an I/O family.
        /// </summary>
        /// <param name="ioFamilyProfile">The I/O family profile.</param>
        /// <returns>The device I/O(s)</returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // The system ID comes from the subclass and is narrowed to ushort below, so it must
            // lie within 0 to 65535 or it wraps silently.
            int systemId = this.GetSystemId(ioFamilyProfile.IoStyle);

            // The contiguous builder lays out the device I/Os; this class only adds stream
            // registration on top of it.
            DeviceIO[] deviceIOs
                = new ContiguousDeviceIOBuilder(
                    this.TypeId,
                    this.ControlSignals,
                    (ushort)systemId,
                    null,
                    null)
                    {
                        SummingCount = this.SummingCount
                    }
                    .BuildDeviceIO(ioFamilyProfile);

            // Streams are registered only when the card sits in another rack; a card hosted by
            // this rack gets none here.
            if (!this.IsHostedByRack(ioFamilyProfile))
            {
                // This rack is not hosting this card
                foreach (DeviceIO deviceIO in deviceIOs)
                {
                    // Every device I/O built for the family gets its streams registered, one
                    // stream per network component.
                    this.RegisterStreams(deviceIO);
                }
            }

            return deviceIOs;
        }

        /// <summary>
        /// Gets a value indicating whether the card is hosted by the rack.
        /// </summary>
        /// <param name="ioFamilyProfile">The IO family profile of interest.</param>
        /// <returns>True if the rack is hosting the card; false otherwise.</returns>
        private bool IsHostedByRack(IoFamilyProfile ioFamilyProfile)
        {
            // The card counts as hosted when the local network ID matches the host ID in the slot
            // address of the profile.
            return this.environment.Services.Get<NetManager>().LocalId
                   == ioFamilyProfile.Slot.Address.HostID;
        }

        /// <summary>
        /// Registers the streams for the components of a device I/O.
        /// </summary>
        /// <param name="deviceIO">The device I/O.</param>
        private void RegisterStreams(
            DeviceIO deviceIO)
        {
            // The host ID is captured once so each lambda below builds its terminal against the
            // same host.
            HostID hostId = deviceIO.NetIO.Address.HostID;
            Func<Component, Stream> createStream;
            switch (deviceIO.NetIO.IOStyle)
            {
                // The default I/O style means no style was set, which is treated as an invalid
                // state, not a bad argument.
                case default(RoutingAssignerArgs.IoStyle):
                    throw new InvalidOperationException();

                case RoutingAssignerArgs.IoStyle.Source:
                    createStream = component => this.CreateOriginStream(hostId, component);
                    break;

                case RoutingAssignerArgs.IoStyle.Destination:
                      createStream = component => this.CreateTerminalStream(hostId, component);
                      break;

                // Any style value outside the known ones is rejected as out of range.
                default:
                      throw new ArgumentOutOfRangeException();
            }

            // Streams keep the order of the network components, so stream i belongs to component
            // i.
            Stream[] streams = deviceIO
                .NetComponents.Select(createStream).ToArray();

            deviceIO.Components.Register(streams);
        }

        /// <summary>
        /// Creates an origin I/O stream.
        /// </summary>
        /// <param name="hostId">The ID of the host.</param>
        /// <param name="component">The source component.</param>
        /// <returns>The origin stream.</returns>
        private Stream CreateOriginStream(
            HostID hostId, Component component)
        {
            // Origin streams use terminal 1 on the host; terminal streams use terminal 0.
            return new OriginStream(
                hostId,
                this.ControlSignals,
                new TerminalSpecifier(
                    new Terminal(hostId, 1),
                    (short)component.Index,
                    MadiCommunicationsProtocol.Instance,
                    component.Address));
        }

        /// <summary>
        /// Creates a terminal I/O stream.
        /// </summary>
        /// <param name="hostId">The ID of the host.</param>
        /// <param name="component">The destination component.</param>
        /// <returns>The terminal stream.</returns>
        private Stream CreateTerminalStream(
            HostID hostId, Component component)
        {
            return new TerminalStream(
                hostId,
                this.ControlSignals,
                new TerminalSpecifier(
                    new Terminal(hostId, 0),
                    (short)component.Index,
                    MadiCommunicationsProtocol.Instance,
                    component.Address));
        }

        /// <summary>
        /// Disposes of any managed memory owned by 
        /// the <see cref="MadiDeviceIOBuilder"/> class.
        /// </summary>
        /// <param name="disposing">
        /// True if the managed memory is being disposed; false otherwise.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // The base dispose runs in finally, so it happens even if the local clean-up throws.
            try
            {
                if (disposing)
                {
                    // Only the reference to the environment is dropped; the environment itself is
                    // not disposed here.
                    this.environment = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
