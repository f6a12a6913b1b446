/*
 * Builds device IOs for a signal group chosen by a subclass and, when the target slot sits on
 * another host, attaches a stream to every network component. BuildDeviceIO asks the subclass for
 * the channel count of the profile's IO style. It then builds DeviceIOCount contiguous device IOs
 * with the subclass's summing count and compares the slot's host ID with the local NetManager ID.
 * For remote slots, RegisterStreams picks a StreamFactory method by IO style and registers one
 * stream per component. The environment is held until Dispose clears it, so building after
 * disposal cannot reach NetManager.
 */
using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.Streaming;
namespace RouterCard
{
    abstract class RemoteStreamDeviceIOBuilder : DeviceIOBuilder
    {
        private PRIRORA.IODevice.IEnvironment environment;

        public abstract Signals SignalGroup { get; }

        public abstract ushort DeviceIOCount { get; }

        public abstract uint DefaultSummingCount { get; }

        protected abstract int GetChannelCount(IoStyle ioStyle);

        protected RemoteStreamDeviceIOBuilder(IEnvironment environment)
        {
            this.environment = environment;
        }

        public override PRIRORA.IODevice.DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile)
        {
            // The subclass's channel count is narrowed to ushort, so it has to stay within that
            // range.
            var channelCount = (ushort)GetChannelCount(ioFamilyProfile.IoStyle);
            var buildDeviceIo = new ContiguousDeviceIOBuilder(DeviceIOCount,
                                                          SignalGroup, channelCount)
            {
                SummingCount = DefaultSummingCount
            }.BuildDeviceIO(ioFamilyProfile);

            // Local slots get no streams, and only device IOs on a remote host are wired up.
            if (!IsLocalSlot(ioFamilyProfile))
                foreach (var terminalIo in buildDeviceIo)
                    RegisterStreams(terminalIo);
            return buildDeviceIo;
        }

        private bool IsLocalSlot(IoFamilyProfile ioFamilyProfile)
        {
            return environment.Services.Get<NetManager>().LocalId ==
                   ((Domain)ioFamilyProfile.Slot).Address.HostID;
        }

        /// <summary>
        /// Carries the host and owner into instance methods so they can serve as the Func selector.
        /// Both fields must be set before either method is used.
        /// </summary>
        private sealed class StreamFactory
        {
            public HostID HostId;

            public RemoteStreamDeviceIOBuilder Owner;

            internal Stream CreateOriginStream(Component component)
            {
                // Origin streams use terminal 1 of the host, whereas CreateTerminalStream uses
                // terminal 0. Both tag the component's index and address with the MADI protocol.
                var item = new TerminalSpecifier(
                    new Terminal(HostId, (short)1),
                    (short)((Domain)component).Index, MadiCommunicationsProtocol.Instance,
                    ((Domain)component).Address);

                return new OriginStream(
                    HostId,
                    Owner.SignalGroup,
                    item);
            }

            internal Stream CreateTerminalStream(Component component)
            {
                var item = new TerminalSpecifier(
                    new Terminal(HostId, (short)0),
                    (short)((Domain)component).Index, MadiCommunicationsProtocol.Instance,
                    ((Domain)component).Address);

                return new TerminalStream(HostId, Owner.SignalGroup, item);
            }
        }

        private void RegisterStreams(DeviceIO deviceIO)
        {
            var item = new StreamFactory
            {
                Owner = this,
                HostId = ((Domain)deviceIO.NetIO).Address.HostID
            };

            Func<Component, Stream> selector;
            // A destination device IO gets origin streams and a source gets terminal streams. An
            // undefined or unknown style throws before anything is registered.
            switch (deviceIO.NetIO.IOStyle)
            {
                case IoStyle.Destination:
                    selector = item.CreateOriginStream;
                    break;

                case IoStyle.Source:
                    selector = item.CreateTerminalStream;
                    break;

                case IoStyle.UndefinedIOStyle:
                    throw new InvalidOperationException();

                default:
                    throw new ArgumentOutOfRangeException();
            }

            var stream = deviceIO.NetComponents.Select(selector).ToArray();

            deviceIO.Components.Register(stream);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    environment = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
