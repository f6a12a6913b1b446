using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.IODevice.Memory;
using DbType = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;
using System.Linq;
using PRIRORA.Madi;
namespace RouterCard
{
    /// <summary>
    /// Abstract <see cref="DeviceIOBuilder"/> that builds Madi device I/O and registers their streams when the I/O belongs to another host.
    /// </summary>
    internal abstract class ContextFactoryActivityService : DeviceIOBuilder
    {
        #region Fields

        private IEnvironment environment;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the device class.
        /// </summary>
        /// <value>
        /// The device class.
        /// </value>
        public abstract Signals SavePluginAndClonePane { get; }
        /// <summary>
        /// Gets the device type.
        /// </summary>
        /// <value>
        /// The device type.
        /// </value>
        public abstract ushort ReduceOutlineAndClonePane {get;}
        /// <summary>
        /// Gets the summing count of the built device I/O.
        /// </summary>
        /// <value>
        /// The summing count.
        /// </value>
        public abstract uint windowInitializedAndlogCount { get; }

        #endregion

        /// <summary>
        /// Given the I/O style, return the number of types that the <see cref="IoFamilyProfile"/> will build.
        /// </summary>
        /// <param name="ioStyle">The I/O style.</param>
        /// <returns>The number of types that are needed.</returns>
        protected abstract int ReduceTeltanexAndClonePane(DbType ioStyle);

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextFactoryActivityService"/> class.
        /// </summary>
        /// <param name="environment">The environment.</param>
        protected ContextFactoryActivityService(IEnvironment environment)
        {
            this.environment = environment;
        }

        #endregion

        #region IDeviceIOBuilder Members

        /// <summary>
        /// Builds the device I/O.
        /// </summary>
        /// <param name="ioFamilyProfile">The I/O family profile.</param>
        /// <returns>
        /// Created Madi <see cref="DeviceIO"/> instances.
        /// </returns>
        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // The builder asks for the type count for this I/O style and narrows it to ushort; the
            // subclasses return 1, 5 or 6, so the cast loses nothing there.
            var numberOfTypes = (ushort)ReduceTeltanexAndClonePane(ioFamilyProfile.IoStyle);
            var deviceIOs = new ContiguousDeviceIOBuilder(
                ReduceOutlineAndClonePane, SavePluginAndClonePane, numberOfTypes, null, null) { SummingCount = windowInitializedAndlogCount }.BuildDeviceIO(ioFamilyProfile);

            // Streams are registered only for I/O hosted elsewhere; I/O on the local host gets no
            // origin or terminal streams from this builder.
            if (!IsLocal(ioFamilyProfile))
            {
                foreach (var deviceIO in deviceIOs)
                {
                    RegisterStreams(deviceIO);
                }
            }

            return deviceIOs;
        }

        #endregion

        private bool IsLocal(IoFamilyProfile ioFamilyProfile)
        {
            // The comparison is against the slot's host, not each device I/O's own address, so one
            // answer covers every device I/O built from the profile.
            return environment.Services.Get<NetManager>().LocalId == ioFamilyProfile.Slot.Address.HostID;
        }

        private void RegisterStreams(DeviceIO deviceIO)
        {
            // The host is captured once so both lambdas below build streams addressed to the host
            // that owns this I/O.
            var hostId = deviceIO.NetIO.Address.HostID;
            Func<Component, Stream> create;
            switch (deviceIO.NetIO.IOStyle)
            {
                case DbType.None:
                    // An I/O with no style cannot be given a stream direction, so it is rejected
                    // rather than left with no streams.
                    throw new InvalidOperationException();
                case DbType.Input:
                    create = n => CreateOriginStream(hostId, n);
                    break;
                case DbType.Output:
                    create = n => CreateTerminalStream(hostId, n);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Register the created streams with the device
            var streams = deviceIO.NetComponents.Select(create).ToArray();
            deviceIO.Components.Register(streams);
        }

        private Stream CreateOriginStream(HostID hostId, Component component)
        {
            // Inputs use terminal 1 and outputs use terminal 0 on the owning host; swapping these
            // numbers would send streams to the wrong end of the connection.
            var specifier = new TerminalSpecifier(new Terminal(hostId, 1), (short)component.Index, MadiCommunicationsProtocol.Instance, component.Address);
            return new OriginStream(hostId, SavePluginAndClonePane, specifier);
        }

        private Stream CreateTerminalStream(HostID hostId, Component component)
        {
            var specifier = new TerminalSpecifier(new Terminal(hostId, 0), (short)component.Index, MadiCommunicationsProtocol.Instance, component.Address);
            return new TerminalStream(hostId, SavePluginAndClonePane, specifier);
        }

        #region Disposing

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    // Only the reference is dropped; the environment is not disposed here, and the
                    // base class is still disposed even if this step throws.
                    environment = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
