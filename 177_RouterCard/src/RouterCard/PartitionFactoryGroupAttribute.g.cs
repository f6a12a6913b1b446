using System;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.Madi;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.Streaming;

namespace RouterCard {
    internal abstract class PartitionFactoryGroupAttribute : DeviceIOBuilder {
        private IEnvironment environment;

        protected PartitionFactoryGroupAttribute(IEnvironment environment) {
            this.environment = environment;
        }

        public abstract Signals AllocateDriveAndClearServer { get; }

        public abstract ushort JoinPageAndClearServer { get; }

        public abstract uint urlInitializedAndpropStoreLength { get; }

        public override DeviceIO[] BuildDeviceIO(IoFamilyProfile ioFamilyProfile) {
            var numStreams = (ushort)ClearTreeNodeAndClearServer(ioFamilyProfile.IoStyle);
            var deviceIOs = new ContiguousDeviceIOBuilder(JoinPageAndClearServer, AllocateDriveAndClearServer, numStreams, null, null) {
                SummingCount = urlInitializedAndpropStoreLength
            }.BuildDeviceIO(ioFamilyProfile);
            if (!IsLocalHost(ioFamilyProfile))
                foreach (DeviceIO deviceIO in deviceIOs)
                    RegisterStreams(deviceIO);
            return deviceIOs;
        }

        protected abstract int ClearTreeNodeAndClearServer(IoStyle ioStyle);

        private bool IsLocalHost(IoFamilyProfile ioFamilyProfile) {
            return environment.Services.Get<NetManager>().LocalId == ioFamilyProfile.Slot.Address.HostID;
        }

        private void RegisterStreams(DeviceIO deviceIO) {
            HostID serverId = deviceIO.NetIO.Address.HostID;
            Func<Component, Stream> streamAssigner;
            switch (deviceIO.NetIO.IOStyle) {
            case IoStyle.Undefined:
                throw new InvalidOperationException();
            case IoStyle.MidiInput:
                streamAssigner = delegate(Component component) {
                    var terminal = new TerminalSpecifier(new Terminal(serverId, 1), (short)component.Index,
                        MadiCommunicationsProtocol.Instance, component.Address);
                    return new OriginStream(serverId, AllocateDriveAndClearServer, terminal);
                };
                break;
            case IoStyle.MidiOutput:
                streamAssigner = delegate(Component component) {
                    var terminal = new TerminalSpecifier(new Terminal(serverId, 0), (short)component.Index,
                        MadiCommunicationsProtocol.Instance, component.Address);
                    return new TerminalStream(serverId, AllocateDriveAndClearServer, terminal);
                };
                break;
            default:
                throw new ArgumentOutOfRangeException();
            }
            Stream[] streams = deviceIO.NetComponents.Select(streamAssigner).ToArray();
            deviceIO.Components.Register(streams);
        }

        protected override void Dispose(bool disposing) {
            try {
                if (disposing)
                    environment = null;
            } finally {
                base.Dispose(disposing);
            }
        }
    }
}
