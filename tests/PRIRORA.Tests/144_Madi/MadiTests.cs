using System.Linq;
using PRIRORA.DspIO;
using PRIRORA.Madi;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.BulkIO;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.Madi
{
    /// <summary>
    /// MADI on BulkIO as the program joins them (see <see cref="BulkIOFixture"/>, whose second
    /// range is a MADI buffer card): the MADI protocol and its slot allocation on the routing
    /// engine, the local MADI terminals and the DSP slot assignments at them, the buffer card's port
    /// names and the sync sources its ports give.
    /// </summary>
    [Collection("BulkIO")]
    public class MadiTests
    {
        [Fact]
        public void The_MADI_protocol_counts_its_channels_by_rate_and_signal_and_builds_online_connections()
        {
            var protocol = MadiCommunicationsProtocol.Instance;
            Assert.Equal(64, protocol.GetChannelCount(48000, Signals.Audio));
            Assert.Equal(32, protocol.GetChannelCount(96000, Signals.Audio));
            Assert.Equal(0, protocol.GetChannelCount(192000, Signals.Audio));
            Assert.Equal(32, protocol.GetChannelCount(48000, Signals.Metering));
            Assert.Equal(16, protocol.GetChannelCount(48000, Signals.Control));
            Assert.Equal(0, protocol.GetChannelCount(48000, Signals.Midi));

            var connection = protocol.BuildConnection(new ConnectionID(new Terminal(new HostID(0x1441), 1), new Terminal(new HostID(0x1442), 1), SignalFlows.Transmit));
            Assert.Equal(NetworkStatus.Online, connection.NetStatus);
            Assert.Equal("MADI", connection.Classification.Title);
            Assert.Same(protocol, Singleton<CommunicationsProtocolRegistry>.Instance.GetProtocol("MADI"));
        }

        [Fact]
        public void Routes_over_a_MADI_connection_take_the_first_audio_slot_free_on_its_terminal()
        {
            var box = new Host(new HostID(0x1440), "MadiBox");
            var outputs = new Io(new Slot(new SubHost(box, 1, "Local"), 1, "1"), 1, IoStyle.Destination, "Outputs", Signals.Audio, 1);
            var first = new Component(outputs, 1, "1", Signals.Audio, 1);
            var second = new Component(outputs, 2, "2", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(box);
            var deskTerminal = new Terminal(RoutingFixture.DeskId, 7);
            NetManager.Instance.Connections.Register(MadiCommunicationsProtocol.Instance.BuildConnection(new ConnectionID(deskTerminal, new Terminal(box.Address.HostID, 1), SignalFlows.Transmit)));
            RoutingFixture.Allocators.Register(BulkIOFixture.Container.GetExportedValues<IAllocatesStreamingResources>().Single());
            RoutingFixture.Router.RouteStreamer.RegisterStreamingNode(RoutingFixture.Nodes.BuildNode(box));

            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.Playback, first));
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.Talkback, second));

            Assert.Contains(RoutingFixture.Streamer.ExternalChanges, change => change.StartsWith("Start " + deskTerminal + " slot 0 > "));
            Assert.Contains(RoutingFixture.Streamer.ExternalChanges, change => change.StartsWith("Start " + deskTerminal + " slot 1 > "));
        }

        [Fact]
        public void The_local_MADI_terminals_of_a_port_carry_its_DSP_slot_assignments()
        {
            var factory = BulkIOFixture.Container.GetExportedValue<LocalHostMadiConnectionFactory>();
            var port = BulkIOFixture.Port(2, 2);
            var tx = factory.GetLocalMadiTerminal(port, SignalFlows.Tx);
            Assert.Equal(new Terminal(NetManager.Instance.LocalId, 100 + 43 * 2), tx);
            Assert.Equal(new Terminal(NetManager.Instance.LocalId, 100 + 43 * 2 + 1), factory.GetLocalMadiTerminal(port, SignalFlows.Rx));

            BulkIOFixture.Container.GetExportedValue<LocalMadiDspIOConfigurer>().ConfigureDspIOAtPorts(BulkIOFixture.BufferCard.PrimaryMadiPortDrivers);
            Assert.Same(RoutableDspCardInput.Get(BulkIOFixture.DspCard.Input(43 * 64)), DspAudioSlotAssignmentRegistry.Sources.GetAssignment(new TerminalSlot(tx, 1)));
            Assert.Same(RoutableDspCardOutput.Get(BulkIOFixture.DspCard.Output(43 * 64 + 9)),
                DspAudioSlotAssignmentRegistry.Dests.GetAssignment(new TerminalSlot(factory.GetLocalMadiTerminal(port, SignalFlows.Rx), 10)));
        }

        [Fact]
        public void A_buffer_cards_ports_are_named_by_the_card_and_their_place_on_it()
        {
            var port = BulkIOFixture.Port(2, 2);
            Assert.Equal("Port 2", port.Name);
            BulkIOFixture.BufferCard.Name = "Rack";
            try
            {
                Assert.Equal("Rack Port 2", port.Name);
                Assert.Equal("Rack Port 2", port.MadiPortNetDomains.NetSlot.Name);
            }
            finally
            {
                BulkIOFixture.BufferCard.Name = "";
            }
        }

        [Fact]
        public void The_fitted_ports_of_a_card_are_its_sync_sources()
        {
            var monitor = new MadiSyncSourcesMonitor(BulkIOFixture.BufferCard.MadiPorts);
            var changes = 0;
            monitor.ResourceAvailabilityChanged += (sender, e) => changes++;
            Assert.Equal(new[] { 3, 4, 5, 6 }, monitor.AvailableResources);

            var port = BulkIOFixture.Port(2, 4);
            port.IsFitted = false;
            try
            {
                Assert.Equal(1, changes);
                Assert.Equal(new[] { 3, 4, 5 }, monitor.AvailableResources);
            }
            finally
            {
                port.IsFitted = true;
            }
        }
    }
}
