/*
 * Builds the device IOs for one connector type from counts a subclass supplies, and registers
 * streams for their components when the device sits on another host. BuildDeviceIO asks the
 * subclass for the component count of the profile's IO style and passes that, the device IO count,
 * the connector signals and the summing count to a ContiguousDeviceIOBuilder. It then compares the
 * profile's slot host with the local network ID, and only non-local devices get streams. The
 * stored environment is cleared on disposal, so BuildDeviceIO has to run before Dispose.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.RouterCard;
using PRIRORA.RoutingEngine.Streaming;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RouterCard
{
    internal abstract class MadiDeviceIOBuilder : DeviceIOBuilder
    {
        private IEnvironment environment;
        public abstract Signals ConnectorSignals { get; }

        protected MadiDeviceIOBuilder(IEnvironment environment)
        {
            this.environment = environment;
        }

        public abstract ushort DeviceIOCount { get; }
        public abstract uint SummingCount { get; }

        protected abstract int GetComponentCount(RoutingAssignerArgs.IoStyle ioStyle);

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // The subclass count is cast to ushort, so a value above 65535 would wrap rather than
            // fail here.
            ushort componentCount = (ushort)GetComponentCount(ioFamilyProfile.IoStyle);
            DeviceIO[] deviceIOs = new ContiguousDeviceIOBuilder(DeviceIOCount, ConnectorSignals, componentCount)
            {
                SummingCount = SummingCount
            }.BuildDeviceIO(ioFamilyProfile);

            if (!IsLocal(ioFamilyProfile))
            {
                foreach (DeviceIO deviceIO in deviceIOs)
                {
                    RegisterStreams(deviceIO);
                }
            }

            return deviceIOs;
        }

        private bool IsLocal(IoFamilyProfile ioFamilyProfile)
        {
            // The NetManager is looked up in the environment's services on every call, and a
            // matching host ID marks the slot as being on this machine.
            return environment.Services.Get<NetManager>().LocalId == ioFamilyProfile.Slot.Address.HostID;
        }

        private void RegisterStreams(DeviceIO deviceIO)
        {
            HostID hostId = deviceIO.NetIO.Address.HostID;

            Stream[] streams;
            // Source components become OriginStreams on terminal 1 and destination components
            // become TerminalStreams on terminal 0, each built from the component index (cast to
            // short), its address and the MADI protocol. Undefined or unknown styles throw before
            // anything is registered.
            switch (deviceIO.NetIO.IOStyle)
            {
                case RoutingAssignerArgs.IoStyle.Undefined:
                    throw new InvalidOperationException();
                case RoutingAssignerArgs.IoStyle.Source:
                    {
                        streams = (from component in deviceIO.NetComponents
                                   let terminal = new TerminalSpecifier(new Terminal(hostId, 1), (short)component.Index, MadiCommunicationsProtocol.Instance, component.Address)
                                   select new OriginStream(hostId, ConnectorSignals, terminal)
                            )
                                    .ToArray<Stream>();
                        break;
                    }
                case RoutingAssignerArgs.IoStyle.Destination:
                    {
                        streams = (from component in deviceIO.NetComponents
                                   let terminal = new TerminalSpecifier(new Terminal(hostId, 0), (short)component.Index, MadiCommunicationsProtocol.Instance, component.Address)
                                   select new TerminalStream(hostId, ConnectorSignals, terminal)
                            )
                                    .ToArray<Stream>();
                        break;
                    }
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // All of the device's streams are registered in one call, only after the whole array
            // has been built.
            deviceIO.Components.Register(streams);
        }

        /// <summary>
        /// The base Dispose runs in the finally block, so it still runs if clearing the environment
        /// throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    environment = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
