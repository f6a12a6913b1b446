using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RouterCard;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TalbeVik.IO;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib;
using Xunit;
using RackConfiguration = PRIRORA.RouterCard.Configuration;

namespace PRIRORA.Tests.RouterCard
{
    /// <summary>
    /// The router card as a stage box driver hosts it: found in its rack's memory, which names the
    /// two I/O cards it carries, then kept in step with that memory (status, names, the cards' words,
    /// GPI words) and its GPI and MIDI I/O routed through the routing engine.
    /// </summary>
    [Collection("Routing engine")]
    public class RouterCardTests
    {
        private static readonly RackConfiguration AnalogueAndRensavia = RackConfiguration.Build(19, 35);

        private sealed class TestEnvironment : IEnvironment
        {
            public TestEnvironment()
            {
                Services.Register(NetManager.Instance);
                Services.Register(GpiIoRegistry.Instance);
                Services.Register(MidiIoRegistry.Instance);
            }

            public Container Services { get; } = new Container();
        }

        private sealed class TestMidiController : MidiController
        {
            public readonly List<Tuple<byte[], int>> Sent = new List<Tuple<byte[], int>>();

            public TestMidiController() : base(0)
            {
            }

            public override void SendData(byte[] data, int daisyChainIndex = 0) => Sent.Add(Tuple.Create(data, daisyChainIndex));
        }

        static RouterCardTests()
        {
            RoutingFixture.Router.RouteStreamer.ToString();
            var streamers = SignalTypeStreamerRegistry.Instance.SignalStreamers;
            if (!streamers.OfType<GpiSignalStreamer>().Any())
                SignalTypeStreamerRegistry.Instance.RegisterSignalStreamer(new GpiSignalStreamer());
            if (!streamers.OfType<MidiSignalStreamer>().Any())
                SignalTypeStreamerRegistry.Instance.RegisterSignalStreamer(new MidiSignalStreamer());
        }

        private static TestRackHost OnlineRack(ushort headerId = RackController.IngressEgressHeaderId)
        {
            var host = new TestRackHost();
            host.Build(AnalogueAndRensavia);
            host.MemoryController.HeaderId = headerId;
            TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(0, TestRackHost.Image())));
            return host;
        }

        private static Component Pin(DeviceIO io, ushort number) =>
            (Component)NetManager.Instance.Domains.GetDomain(io.NetIO.Address.CreateNested(number));

        [Fact]
        public void A_rack_that_appears_in_memory_comes_online_with_its_status_and_the_cards_it_carries()
        {
            using (var host = new TestRackHost())
            {
                var card = host.Build(AnalogueAndRensavia);
                var firmwareChanges = 0;
                card.FirmwareVersionsChanged += (sender, e) => firmwareChanges++;
                Assert.False(card.IsActive);
                Assert.Equal(2, card.HostedIOCards.Length);
                Assert.All(card.HostedIOCards, hosted => Assert.False(hosted.IsActive));

                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(0, TestRackHost.Image())));

                Assert.True(card.IsActive);
                Assert.Equal(SignalFlows.Transmit | SignalFlows.Receive, card.SignalFlows);
                Assert.Equal(0x41, card.RackType);
                Assert.Equal(3, card.RackId);
                Assert.Equal(0x0102, card.FirmwareVersion);
                Assert.Equal(new[] { 0x0201, 0x0301 }, card.HostedIOCards.Select(hosted => (int)hosted.FirmwareVersion));
                Assert.All(card.HostedIOCards, hosted => Assert.True(hosted.IsFitted && hosted.IsActive));
                Assert.Equal(3, firmwareChanges);

                // The second slot empties: its card is no longer fitted.
                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(11, 0)));
                Assert.False(card.HostedIOCards[1].IsFitted);
                Assert.True(card.HostedIOCards[0].IsFitted);
            }
        }

        [Fact]
        public void A_rack_built_on_memory_that_holds_it_is_online_from_the_start()
        {
            using (var host = new TestRackHost())
            {
                host.MemoryController.UpdateMemory(0, 0, 830, host.MemoryController.Stamp(TestRackHost.Image()));

                var card = host.Build(AnalogueAndRensavia);

                Assert.True(card.IsActive);
                Assert.Equal(3, card.RackId);
                Assert.Equal(0x0102, card.FirmwareVersion);
            }
        }

        [Fact]
        public void The_console_names_a_two_way_rack_and_an_egress_only_rack_names_itself()
        {
            using (var host = OnlineRack())
            {
                var card = host.RouterCard;
                var rack = new Host(new HostID(0x177001), "Stage");
                card.NameInMemory.NameableObject = rack;
                Assert.Equal("Stage", host.Name(20));

                // A name the rack reports is foreign: the console's goes back.
                TestRackHost.OnAConsole(() => host.RackWrites(20, 'X', 'Y', 0, 0, 0, 0, 0, 0, 0, 0));
                Assert.Equal("Stage", host.Name(20));
                Assert.Equal("Stage", rack.Name);
            }

            using (var host = OnlineRack(RackController.EgressHeaderId))
            {
                var card = host.RouterCard;
                Assert.Equal(SignalFlows.Transmit, card.SignalFlows);
                Assert.False(card.CanWriteToMemory);
                Assert.Null(card.MemoryWriter);
                var rack = new Host(new HostID(0x177002), "Stage");
                card.NameInMemory.NameableObject = rack;

                TestRackHost.OnAConsole(() => host.RackWrites(20, 'S', 'i', 'd', 'e', 0, 0, 0, 0, 0, 0));

                Assert.Equal("Side", rack.Name);
                Assert.Equal("Side", card.Name);
                Assert.Equal(0, host.MemoryController.Writes);
            }
        }

        [Fact]
        public void The_hosted_cards_channels_are_named_and_set_in_their_place_of_the_rack_memory()
        {
            using (var host = OnlineRack())
            {
                var card = host.RouterCard;
                var slot = new Slot(new SubHost(new Host(new HostID(0x177003), "Rack"), 1, "Audio"), 1, "1");
                Func<IoStyle, IEnumerator<DeviceIO>> ios = style => Enumerable.Range(1, 16)
                    .Select(i => new DeviceIO(new Io(slot, (ushort)i, style, style + " " + i, Signals.Audio, 1)))
                    .ToList()
                    .GetEnumerator();
                card.BuildAnalogueIO(ios(IoStyle.Source), ios(IoStyle.Destination));

                // The first card's ADC names from 190 and DAC names from 510, ten words each.
                Assert.Equal("Source 2", host.Name(200));
                Assert.Equal("Destinatio", host.Name(510));

                // The first card's words start at 30: its ADC switch words at +34, one bit per ADC.
                Assert.True(card.TryApplyIOSettings(1, new AdcSettings { PhantomPower = true }));
                Assert.Equal(0x0002, host.Word(30 + 34));

                // The rack reports the phantom power of ADC 3 on as well.
                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(30 + 34, 0x0006)));
                Assert.True(card.AdcSettings().ElementAt(2).PhantomPower);
            }
        }

        [Fact]
        public void A_rack_with_its_second_slot_empty_still_answers_a_channel_name_the_rack_reports()
        {
            using (var host = new TestRackHost())
            {
                var card = host.Build(RackConfiguration.Build(19));
                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(0, TestRackHost.Image(19, 99))));
                Assert.Single(card.HostedIOCards);
                var slot = new Slot(new SubHost(new Host(new HostID(0x177004), "Rack"), 1, "Audio"), 1, "1");
                Func<IoStyle, IEnumerator<DeviceIO>> ios = style => Enumerable.Range(1, 16)
                    .Select(i => new DeviceIO(new Io(slot, (ushort)i, style, style + " " + i, Signals.Audio, 1)))
                    .ToList()
                    .GetEnumerator();
                card.BuildAnalogueIO(ios(IoStyle.Source), ios(IoStyle.Destination));

                // A foreign name at the card's second ADC name (200), past the empty slot's words:
                // the console's goes back.
                TestRackHost.OnAConsole(() => host.RackWrites(200, 'X', 'Y', 0, 0, 0, 0, 0, 0, 0, 0));
                Assert.Equal("Source 2", host.Name(200));
            }
        }

        [Fact]
        public void A_GPI_input_of_the_rack_routed_to_its_GPO_output_switches_the_output_word()
        {
            using (var host = OnlineRack())
            {
                var environment = new TestEnvironment();
                var subHost = new SubHost(RoutingFixture.Desk, 0x177, "GPIO");
                var gpi = host.RouterCard.BuildGpiIO(subHost, environment);
                NetManager.Instance.Domains.Register(subHost);
                gpi.RegisterRoutableIO(environment);
                var inputs = gpi.DeviceIOCollection.Inputs.Single();
                var outputs = gpi.DeviceIOCollection.Outputs.Single();
                Assert.Equal(6, inputs.NetComponents.Count());
                Assert.Equal(5, outputs.NetComponents.Count());
                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(Pin(inputs, 2), Pin(outputs, 1)));

                // GPI 2 closes (bit 1 of the input word at 6): GPO 1 (bit 0 of the word at 5) follows.
                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(6, 0x0002)));
                Assert.Equal(0x0001, host.Word(5));

                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(6, 0x0001)));
                Assert.Equal(0x0000, host.Word(5));
                Assert.Throws<InvalidOperationException>(() => host.RouterCard.BuildGpiIO(subHost, environment));
            }
        }

        [Fact]
        public void MIDI_from_the_racks_place_on_the_daisy_chain_routed_to_its_output_goes_back_to_that_place()
        {
            using (var host = OnlineRack())
            {
                var environment = new TestEnvironment();
                var controller = new TestMidiController();
                var subHost = new SubHost(RoutingFixture.Desk, 0x178, "MIDI");
                var midi = host.RouterCard.BuildMidiIO(subHost, environment, controller, 2);
                NetManager.Instance.Domains.Register(subHost);
                midi.RegisterRoutableIO(environment);
                var input = midi.DeviceIOCollection.Inputs.Single();
                var output = midi.DeviceIOCollection.Outputs.Single();
                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(Pin(input, 1), Pin(output, 1)));

                controller.ReceivedMidiData(2, 3, new byte[] { 0x91, 60, 100 });
                controller.ReceivedMidiData(1, 3, new byte[] { 0x91, 61, 100 });

                var sent = controller.Sent.Single();
                Assert.Equal(new byte[] { 0x91, 60, 100 }, sent.Item1);
                Assert.Equal(2, sent.Item2);

                midi.Dispose();
                controller.ReceivedMidiData(2, 3, new byte[] { 0x91, 62, 100 });
                Assert.Single(controller.Sent);
            }
        }

        [Fact]
        public void A_rack_stays_offline_unless_its_memory_holds_its_cards_under_one_known_header()
        {
            using (var host = new TestRackHost())
            {
                var card = host.Build(AnalogueAndRensavia);

                // Off a console the process does not talk to the DSP: memory changes are ignored.
                Assert.False(host.RackWrites(0, TestRackHost.Image()));

                TestRackHost.OnAConsole(() =>
                {
                    // Other cards in the slots.
                    Assert.False(host.RackWrites(0, TestRackHost.Image(18, 35)));
                    // One word under another header.
                    host.MemoryController.UpdateMemory(0, 400, 1, new[] { 0x00010012u });
                    Assert.False(host.RackWrites(0, 0x41));
                    // An unknown header.
                    host.MemoryController.HeaderId = 0x1234;
                    Assert.False(host.RackWrites(0, TestRackHost.Image()));
                });
                Assert.False(card.IsActive);

                host.MemoryController.HeaderId = RackController.IngressEgressHeaderId;
                TestRackHost.OnAConsole(() => Assert.True(host.RackWrites(0, TestRackHost.Image())));
                Assert.True(card.IsActive);

                // The rack leaves: its header goes to 0.
                host.MemoryController.HeaderId = 0;
                TestRackHost.OnAConsole(() => Assert.False(host.RackWrites(0, 0)));
                Assert.False(card.IsActive);
                Assert.All(card.HostedIOCards, hosted => Assert.False(hosted.IsActive));
            }
        }

        [Fact]
        public void Detection_reads_the_card_types_of_a_block_with_one_header_and_keeps_the_known_cards()
        {
            var trace = new SeverityTraceSource("Tests.RouterCard");
            Func<ushort, ushort[], uint[]> stamp = (header, words) => words.Select(word => ((uint)word << 16) | header).ToArray();

            Assert.Throws<ArgumentException>(() => Detector.DetectRackConfiguration(new uint[829], trace));
            Assert.Null(Detector.DetectRackConfiguration(new uint[830], trace));
            Assert.Equal(AnalogueAndRensavia, Detector.DetectRackConfiguration(stamp(0xace9, TestRackHost.Image()), trace));
            Assert.Equal(AnalogueAndRensavia, Detector.DetectRackConfiguration(stamp(0xacea, TestRackHost.Image(0x1213, 0x5623)), trace));
            Assert.Null(Detector.DetectRackConfiguration(stamp(0x1234, TestRackHost.Image()), trace));
            Assert.Null(Detector.DetectRackConfiguration(stamp(0xace9, TestRackHost.Image(98, 99)), trace));
            var mixed = stamp(0xace9, TestRackHost.Image());
            mixed[829] = 0x0000acea;
            Assert.Null(Detector.DetectRackConfiguration(mixed, trace));

            // Cards are kept up to the first unknown code.
            Assert.Single(RackConfiguration.Build(19, 99, 35).IOCardConfigurations);
            Assert.Null(RackConfiguration.Build(98, 99));
            Assert.NotEqual(RackConfiguration.Build(35, 19), AnalogueAndRensavia);
            Assert.False(RackConfiguration.Build(18, 35).DetectInMemory(stamp(0xace9, TestRackHost.Image()), trace));
        }

        [Fact]
        public void A_clock_word_gives_its_base_rate_times_its_multiplier()
        {
            Assert.Equal(FrameRate._44100, ((ushort)0x01).AsFrameRate());
            Assert.Equal((FrameRate)96000, ((ushort)0x12).AsFrameRate());
            Assert.Equal((FrameRate)192000, ((ushort)0x14).AsFrameRate());
            Assert.Throws<ArgumentException>(() => ((ushort)0x21).AsFrameRate());
            Assert.Throws<ArgumentException>(() => ((ushort)0x13).AsFrameRate());
        }
    }
}
