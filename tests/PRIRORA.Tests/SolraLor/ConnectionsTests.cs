using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.SolraLor
{
    public class ConnectionsTests
    {
        private sealed class TestProtocol : CommunicationsProtocol
        {
            public TestProtocol() : base("SolraLor test protocol")
            {
            }

            public override Signals SupportedSignals => Signals.Audio | Signals.Midi;

            public override Connection BuildConnection(ConnectionID id, global::PRIRORA.NetworkTypes.Redundancy.RedundancyRank redundancy = global::PRIRORA.NetworkTypes.Redundancy.RedundancyRank.Main)
            {
                return new Connection(id, new Classification(Title), SupportedSignals, redundancy);
            }
        }

        private static Terminal T(uint host, short port) => new Terminal(new HostID(host), port);

        [Fact]
        public void ConnectionIdRunsTheWayItsSignalsFlow()
        {
            var sent = new ConnectionID(T(1, 0), T(2, 1), SignalFlows.Transmit);
            var received = new ConnectionID(T(2, 1), T(1, 0), SignalFlows.Receive);

            Assert.Equal(T(1, 0), received.From);
            Assert.Equal(T(2, 1), received.To);
            Assert.Equal(sent, received);
            Assert.Equal(sent.GetHashCode(), received.GetHashCode());
            Assert.NotEqual(sent, new ConnectionID(T(1, 0), T(2, 1), SignalFlows.TransmitOrReceive));
        }

        [Fact]
        public void ChainsLeadFromHostToHostWithoutVisitingOneTwice()
        {
            var protocol = new TestProtocol();
            var connections = new ConnectionsManager();
            ConnectionID ab = new ConnectionID(T(1, 0), T(2, 0), SignalFlows.Transmit);
            ConnectionID bc = new ConnectionID(T(2, 1), T(3, 0), SignalFlows.Transmit);
            ConnectionID ac = new ConnectionID(T(1, 1), T(3, 1), SignalFlows.Transmit);
            ConnectionID ba = new ConnectionID(T(2, 2), T(1, 2), SignalFlows.Transmit);
            Assert.Empty(connections.Register(new[] { ab, bc, ac, ba }.Select(id => protocol.BuildConnection(id)).ToArray()));
            Assert.Single(connections.Register(protocol.BuildConnection(ab)));

            ConnectionID[][] chains = connections.GetConnectionChains(new HostID(1), new HostID(3), Signals.Audio);
            Assert.Equal(new[] { new[] { ac }, new[] { ab, bc } }, chains);
            Assert.Single(connections.GetConnectionChains(new HostID(1), new HostID(3), Signals.Audio, 1));
            Assert.Empty(connections.GetConnectionChains(new HostID(1), new HostID(3), Signals.Video));
            Assert.Equal(new[] { new HostID(1), new HostID(2), new HostID(3) }, chains[1].VisitedHosts());

            Assert.Same(protocol, Singleton<CommunicationsProtocolRegistry>.Instance.GetProtocol(protocol.Title));
            Assert.Equal(new[] { connections.GetConnection(bc) }, connections.Deregister(bc, bc));
            Assert.Null(connections.GetConnection(bc));
        }

        [Fact]
        public void TerminalSlotHoldsOneAssignmentUntilItsHostGoes()
        {
            NetManager net = NetManager.Instance;
            var host = new Host(new HostID(0xA110C), "Slots");
            net.Domains.Register(host);
            var registry = new TerminalSlotAssignmentRegistry<string>();
            var slot = new TerminalSlot(new Terminal(host.Address.HostID, 1), 4);

            registry.Assign(slot, "channel 4");
            Assert.Throws<ArgumentException>(() => registry.Assign(slot, "again"));
            Assert.Equal("channel 4", registry.GetAssignmentsAtTerminal(slot.Terminal)[slot]);

            net.Domains.Deregister(host.Address);
            Assert.Null(registry.GetAssignment(slot));
        }
    }
}
