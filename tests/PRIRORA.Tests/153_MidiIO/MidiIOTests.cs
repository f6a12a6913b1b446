using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.RoutingEngine;
using Xunit;

namespace PRIRORA.Tests.MidiIO
{
    /// <summary>
    /// MIDI I/O as the program joins it: drivers and MIDI sources and destinations registered in
    /// the MIDI I/O registry against their domains, and the MIDI signal streamer, which MEF hands to
    /// the routing engine, carrying the routes the routing server makes between them. Each test
    /// has its own MIDI sub-host on the routing fixture's Desk.
    /// </summary>
    [Collection("Routing engine")]
    public class MidiIOTests
    {
        private sealed class TestInputDriver : InputDriverBase
        {
            public TestInputDriver(int index) : base(index, new SeverityTraceSource("MidiIO.Tests"))
            {
            }
        }

        private sealed class TestOutputDriver : OutputDriverBase
        {
            public readonly List<MidiMessage> Sent = new List<MidiMessage>();

            public TestOutputDriver(int index) : base(index, new SeverityTraceSource("MidiIO.Tests"))
            {
            }

            protected override void SendMessageToHardware(MidiMessage midiMessage)
            {
                Sent.Add(midiMessage);
            }
        }

        private sealed class MidiPorts
        {
            public Io Inputs;
            public Io Outputs;
            public Component Input;
            public Component Output;
        }

        private static readonly MidiSignalStreamer Streamer = new MidiSignalStreamer();

        static MidiIOTests()
        {
            // MEF hands the exported streamer to the routing engine's streamer registry, which the
            // fixture's composition of the router makes.
            RoutingFixture.Router.RouteStreamer.ToString();
            SignalTypeStreamerRegistry.Instance.RegisterSignalStreamer(Streamer);
        }

        private static MidiPorts AddMidiPorts(ushort subHostIndex)
        {
            var subHost = new SubHost(RoutingFixture.Desk, subHostIndex, "Midi " + subHostIndex);
            var slot = new Slot(subHost, 1, "1");
            var ports = new MidiPorts
            {
                Inputs = new Io(slot, 1, IoStyle.Source, "Midi In", Signals.Midi, 1),
                Outputs = new Io(slot, 2, IoStyle.Destination, "Midi Out", Signals.Midi, 1),
            };
            ports.Input = new Component(ports.Inputs, 1, "1", Signals.Midi, 1);
            ports.Output = new Component(ports.Outputs, 1, "1", Signals.Midi, 1);
            NetManager.Instance.Domains.Register(subHost);
            return ports;
        }

        private static List<MidiMessage> Record(IMidiDest dest)
        {
            var received = new List<MidiMessage>();
            dest.DetectedMessage += (sender, e) => received.Add((MidiMessage)e.Data);
            return received;
        }

        [Fact]
        public void A_route_made_by_the_routing_server_carries_an_input_drivers_messages_to_the_destination_until_it_is_unmade()
        {
            var ports = AddMidiPorts(0x153);
            var driver = new TestInputDriver(1);
            var dest = new MidiSignalDest(1);
            Assert.True(MidiIoRegistry.Instance.Sources.Register(driver, ports.Inputs));
            Assert.True(MidiIoRegistry.Instance.Dests.Register(dest, ports.Outputs));
            var received = Record(dest);

            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(ports.Input, ports.Output));
            driver.ProcessMidiData(new byte[] { 0x91, 60, 100, 0xB1 }, 4);
            driver.ProcessMidiData(new byte[] { 7, 90, 0, 0 }, 4);

            Assert.Equal(new[] { MidiMessage.BuildNoteOn(1, 60, 100), MidiMessage.BuildControlChange(1, 7, 90), MidiMessage.BuildControlChange(1, 0, 0) }, received);

            Router.Instance.RoutingServer.UnmakeRoutes(ports.Input.Address, ports.Output.Address, "test");
            driver.ProcessMidiData(new byte[] { 0x91, 61, 100 }, 3);
            Assert.Equal(3, received.Count);
            Assert.False(driver.AcceptingMessages);
        }

        [Fact]
        public void An_output_driver_sends_what_its_routed_sources_generate_to_its_hardware()
        {
            var ports = AddMidiPorts(0x154);
            var source = new MidiSelriFen(1);
            var driver = new TestOutputDriver(1);
            Assert.True(MidiIoRegistry.Instance.Sources.Register(source, ports.Inputs));
            Assert.True(MidiIoRegistry.Instance.Dests.Register(driver, ports.Outputs));
            var received = Record(driver);
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(ports.Input, ports.Output));

            source.GenerateOutput(new MidiOutputActionEventArgs(MidiMessage.BuildProgramChange(3, 5), true, false, false));
            source.GenerateOutput(new MidiOutputActionEventArgs(MidiMessage.BuildNoteOn(0, 64, 0), true, false, true));

            // One program change, then the note on every channel, released as note-offs.
            Assert.Equal(17, driver.Sent.Count);
            Assert.Equal(MidiMessage.BuildProgramChange(3, 5), driver.Sent[0]);
            Assert.Equal(Enumerable.Range(0, 16).Select(channel => MidiMessage.BuildNoteOff(channel, 64, 0)), driver.Sent.Skip(1));
            Assert.Equal(driver.Sent, received);
        }

        [Fact]
        public void The_streamer_refuses_unknown_ends_and_streams_it_cannot_carry()
        {
            var ports = AddMidiPorts(0x155);
            var dest = new MidiSignalDest(1);
            Assert.True(MidiIoRegistry.Instance.Dests.Register(dest, ports.Outputs));
            IStreamsSignalTypes streamer = Streamer;
            var deskId = RoutingFixture.Desk.Address.HostID;

            Assert.Equal(Result.UnknownSource, streamer.ConfigureInternal(StateChange.Start, new InternalStream(deskId, deskId, Signals.Midi, ports.Input.Address, ports.Output.Address)));
            Assert.Equal(Result.NotSupported, streamer.ConfigureThroughToThrough(StateChange.Start, null, null));

            var driver = new TestInputDriver(1);
            Assert.True(MidiIoRegistry.Instance.Sources.Register(driver, ports.Inputs));
            var stream = new InternalStream(deskId, deskId, Signals.Midi, ports.Input.Address, ports.Output.Address);
            Assert.Equal(Result.Ok, streamer.ConfigureInternal(StateChange.Start, stream));
            // The source already feeds the destination.
            Assert.Equal(Result.GeneralError, streamer.ConfigureInternal(StateChange.Start, stream));
            Assert.Equal(Result.Ok, streamer.ConfigureInternal(StateChange.Stop, stream));
            Assert.Equal(Result.GeneralError, streamer.ConfigureInternal(StateChange.Stop, stream));
        }

        [Fact]
        public void The_input_driver_frames_running_status_and_drops_data_it_cannot_frame()
        {
            var driver = new TestInputDriver(1);
            var received = new List<MidiMessage>();
            driver.GeneratedActivity += (sender, e) => received.Add((MidiMessage)e.Data);

            // Data bytes before any status have no running status: dropped.
            driver.ProcessMidiData(new byte[] { 60, 100 }, 2);
            // A message split over calls, then running status, with a note-on of velocity 0.
            driver.ProcessMidiData(new byte[] { 0x90, 60 }, 2);
            driver.ProcessMidiData(new byte[] { 100, 62, 0, 99 }, 3);
            Assert.Equal(new[] { MidiMessage.BuildNoteOn(0, 60, 100), MidiMessage.BuildNoteOff(0, 62, 0) }, received);

            // A framed message that does not build (a note number above 127) is consumed, and the
            // stream goes on.
            driver.ProcessMidiData(new byte[] { 0x90, 200, 1, 0x80, 64, 1 }, 6);
            Assert.Equal(MidiMessage.BuildNoteOff(0, 64, 1), received.Last());
            Assert.Equal(3, received.Count);

            driver.ProcessSingleRawMidiMessage(new byte[] { 0xC2, 7 });
            Assert.Equal(MidiMessage.BuildProgramChange(2, 7), received.Last());
        }

        [Fact]
        public void The_input_driver_drops_data_bytes_after_a_system_reset_and_goes_on()
        {
            var driver = new TestInputDriver(1);
            var received = new List<MidiMessage>();
            driver.GeneratedActivity += (sender, e) => received.Add((MidiMessage)e.Data);

            // A system reset takes no data bytes, so a data byte after it has no running status.
            Assert.True(Task.Run(() => driver.ProcessMidiData(new byte[] { 0xFF, 60 }, 2)).Wait(5000));
            driver.ProcessMidiData(new byte[] { 0x90, 60, 100 }, 3);

            Assert.Equal(new[] { MidiMessage.BuildSystemReset(), MidiMessage.BuildNoteOn(0, 60, 100) }, received);
        }
    }
}
