/*
 * Builds MADI DeviceIO arrays. Subclasses supply the component count, signals, summing count and
 * the number of DeviceIO per I/O style, and a ContiguousDeviceIOBuilder uses these to lay the
 * DeviceIO out. When the profile's slot belongs to a host other than the local NetManager ID, each
 * built DeviceIO also gets one stream registered per net component. Origin style makes
 * OriginStream objects on terminal 1, and Terminus style makes TerminalStream objects on terminal
 * 0. Disposing clears the stored environment, which IsLocal needs, so every build must happen
 * before disposal.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Streaming;

namespace RouterCard
{
    internal abstract class MadiStreamDeviceIOBuilder : DeviceIOBuilder
    {
        /// <summary>
        /// Used only to look up NetManager; set to null on dispose.
        /// </summary>
        private IEnvironment environment;
        public abstract Signals Signals { get; }

        public abstract ushort ComponentCount { get; }

        public abstract uint SummingChannelCount { get; }

        protected abstract int GetDeviceIOCount(RoutingAssignerArgs.IoStyle ioStyle);

        protected MadiStreamDeviceIOBuilder(IEnvironment environment)
        {
            this.environment = environment;
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // The subclass count is narrowed to ushort, so a count above 65535 wraps; for example,
            // 65536 becomes 0.
            ushort num = (ushort)GetDeviceIOCount(ioFamilyProfile.IoStyle);
            DeviceIO[] deviceIOArray = new ContiguousDeviceIOBuilder(
                ComponentCount, Signals, num, null, null)
            {
                SummingCount = SummingChannelCount
            }
            .BuildDeviceIO(ioFamilyProfile);
            // Slots on the local host get no streams registered.
            if (!IsLocal(ioFamilyProfile))
            {
                foreach (DeviceIO deviceIO in deviceIOArray)
                    RegisterStreams(deviceIO);
            }
            return deviceIOArray;
        }

        private bool IsLocal(IoFamilyProfile ioFamilyProfile)
        {
            // The slot must be a Domain; the result is true only when its address's host ID equals
            // the NetManager's local ID.
            return environment.Services.Get<NetManager>().LocalId ==
                   ((Domain)ioFamilyProfile.Slot).Address.HostID;
        }

        private void RegisterStreams(DeviceIO deviceIO)
        {
            // Captured by both local functions, so every stream and terminal for this DeviceIO
            // shares the NetIO's host.
            HostID hostId = ((Domain)deviceIO.NetIO).Address.HostID;
            Func<Component, Stream> funcComponent;
            // Invalid style throws InvalidOperationException, and any unlisted style throws
            // ArgumentOutOfRangeException.
            switch (deviceIO.NetIO.IOStyle)
            {
                case RoutingAssignerArgs.IoStyle.Invalid:
                    throw new InvalidOperationException();
                case RoutingAssignerArgs.IoStyle.Origin:

                    funcComponent = Origin;

                    Stream Origin(Component component)
                    {
                        // Terminal 1 on the same host; the component's index is narrowed to short.
                        TerminalSpecifier ts = new TerminalSpecifier(new Terminal(hostId, 1),
                            (short)((Domain)component).Index, MadiCommunicationsProtocol.Instance,
                            ((Domain)component).Address);
                        return new OriginStream(hostId, Signals, ts);
                    }

                    break;
                case RoutingAssignerArgs.IoStyle.Terminus:

                    funcComponent = Terminus;

                    Stream Terminus(Component component)
                    {
                        // Terminal 0, unlike the origin case's terminal 1.
                        TerminalSpecifier ts = new TerminalSpecifier(new Terminal(hostId, 0),
                            (short)((Domain)component).Index, MadiCommunicationsProtocol.Instance,
                            ((Domain)component).Address);
                        return new TerminalStream(hostId, Signals, ts);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Produces one stream per net component, in the components' order, and registers them
            // together.
            Stream[] streams = (from component in deviceIO.NetComponents select funcComponent(component))
                .ToArray();
            deviceIO.Components.Register(streams);
        }

        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even if clearing the field throws.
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
