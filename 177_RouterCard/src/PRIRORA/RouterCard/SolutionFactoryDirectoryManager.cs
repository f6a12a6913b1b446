/*
 * Base for device I/O builders whose subclasses supply the signal type, partition value, summing
 * count and bit count, which are passed to a ContiguousDeviceIOBuilder. BuildDeviceIO builds the
 * array for a slot. When the slot belongs to a remote host, it then registers one stream per
 * network component on each DeviceIO. The environment given at construction provides the
 * NetManager that tells local slots from remote ones, and it is released on dispose.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Streaming;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.RouterCard
{
    abstract class SolutionFactoryDirectoryManager : DeviceIOBuilder
    {
        IEnvironment _environment;

        protected SolutionFactoryDirectoryManager(IEnvironment environment)
        {
            _environment = environment;
        }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile slot)
        {
            // The subclass's int bit count is cast to ushort before being passed to the builder.
            ushort bitCount = (ushort)LoadVectorAndReplaceDomain(slot.IoStyle);

            ContiguousDeviceIOBuilder builder = new ContiguousDeviceIOBuilder(
                ListPartitionAndReplaceDomain, DisablePaneAndReplaceDomain, bitCount, null, null)
            {
                SummingCount = windowDisposedAndrootLog
            };
            DeviceIO[] array = builder.BuildDeviceIO(slot);

            if (IsLocalSlot(slot))
                return array;

            foreach (var deviceIO in array)
                RegisterStreams(deviceIO);

            return array;
        }

        public abstract Signals DisablePaneAndReplaceDomain { get; }
        public abstract ushort ListPartitionAndReplaceDomain { get; }
        public abstract uint windowDisposedAndrootLog { get; }

        protected abstract int LoadVectorAndReplaceDomain(IoStyle ioStyle);

        bool IsLocalSlot(IoFamilyProfile slot)
        {
            NetManager netManager = _environment.Services.Get<NetManager>();

            // A slot counts as local when its address host ID equals the NetManager's LocalId;
            // local slots return without stream registration.
            return netManager.LocalId == slot.Slot.Address.HostID;
        }

        /// <summary>
        /// Chooses the stream kind from the DeviceIO's IOStyle. Terminus components become
        /// OriginStreams on terminal 1, and Interceptor components become TerminalStreams on
        /// terminal 0, each carrying the component's index and address over the MADI protocol.
        /// Unknown throws InvalidOperationException, and any other style throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        void RegisterStreams(DeviceIO deviceIO)
        {
            HostID hostId = deviceIO.NetIO.Address.HostID;
            Func<Component, Stream> streamSelector;
            switch (deviceIO.NetIO.IOStyle)
            {
                case IoStyle.Unknown:
                    throw new InvalidOperationException();
                case IoStyle.Terminus:
                    streamSelector = c =>
                    {
                        TerminalSpecifier ts = new TerminalSpecifier(
                            new Terminal(hostId, 1), (short)c.Index, Madi.MadiCommunicationsProtocol.Instance, c.Address);
                        return new OriginStream(hostId, DisablePaneAndReplaceDomain, ts);
                    };
                    break;
                case IoStyle.Interceptor:
                    streamSelector = c =>
                    {
                        TerminalSpecifier ts = new TerminalSpecifier(
                            new Terminal(hostId, 0), (short)c.Index, Madi.MadiCommunicationsProtocol.Instance, c.Address);
                        return new TerminalStream(hostId, DisablePaneAndReplaceDomain, ts);
                    };
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            // Creates one stream per network component, in component order, and registers them
            // with the DeviceIO's component collection.
            var streams = deviceIO.NetComponents.Select(streamSelector).ToArray();
            deviceIO.Components.Register(streams);
        }

        protected override void Dispose(bool disposing)
        {
            // The base Dispose runs in finally, so it happens even if clearing the environment
            // throws.
            try
            {
                if (disposing)
                {
                    _environment = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
