using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.Tests.RoutingEngine;
using Xunit;

namespace PRIRORA.Tests.DspIO
{
    /// <summary>
    /// DSP I/O as the program joins it: a DSP card's indexed inputs and outputs made routable,
    /// registered in the DSP I/O registry against their domains on a DSP host, and the DSP audio
    /// signal streamer, which MEF hands to the routing engine, carrying the routes the routing
    /// server makes between them into the DSP signal router. Each test has its own sub-host and its
    /// own card I/O.
    /// </summary>
    [Collection("Routing engine")]
    public class DspIOTests
    {
        private const int Silence = 0;
        private const int IoStartSlot = 100;

        private sealed class TestInput : CoreInput
        {
            public TestInput(int uId) : base(uId)
            {
            }

            public override int OutputSlot => IsConnected ? IoStartSlot + ConnectedSlotIndex : DefaultOutputSlot;

            public override int DefaultOutputSlot => Silence;
        }

        private sealed class TestOutput : CoreOutput
        {
            public TestOutput(int uId) : base(uId)
            {
                InputRoute = Silence;
            }

            public override int InputRoute { get; protected set; }

            public override bool ResetInputRoute()
            {
                if (InputRoute == Silence)
                    return false;
                InputRoute = Silence;
                return true;
            }
        }

        /// <summary>A DSP destination of two legs, each taking its own slot.</summary>
        private sealed class TwoLegDest : IDspDest
        {
            public readonly int[] Slots = { Silence, Silence };

            public int Index => 100;

            public RoutingPoint RoutingPoint => RoutingPoint.OutputPort;

            public string RouteName => "Two legs";

            public ILabelsFormat FormatLabeller => null;

            public int NumLegs() => 2;

            public event System.EventHandler<PRIRORA.RoutingEngine.IO.LegsConfigChangeEventArgs> NumLegsChanged { add { } remove { } }

            public bool MakeInputRoute(int inputSlot, int leg = 0)
            {
                Slots[leg] = inputSlot;
                return true;
            }

            public bool ClearInputRoute(int leg = 0)
            {
                Slots[leg] = Silence;
                return true;
            }
        }

        /// <summary>The audio engine's DSP card, whose I/O the connectors index.</summary>
        private sealed class TestCard : IHasIndexedIO
        {
            public readonly TestInput[] Inputs = Enumerable.Range(0, 16).Select(uId => new TestInput(uId)).ToArray();
            public readonly TestOutput[] Outputs = Enumerable.Range(0, 16).Select(uId => new TestOutput(uId)).ToArray();

            public CoreInput[] GetIndexedInputs(int startIndex, int count) => Inputs.Skip(startIndex).Take(count).ToArray<CoreInput>();

            public CoreOutput[] GetIndexedOutputs(int startIndex, int count) => Outputs.Skip(startIndex).Take(count).ToArray<CoreOutput>();
        }

        private sealed class CardIo
        {
            public SubHost SubHost;
            public Io InputIo;
            public Io OutputIo;
            public Component Input;
            public Component Output;
            public RoutableDspCardInput Source;
            public RoutableDspCardOutput Dest;
        }

        private static readonly Host Dsp = new Host(new HostID(0x0610), "Dsp");
        private static readonly TestCard Card = new TestCard();
        private static readonly DspAudioSignalStreamer Streamer;

        static DspIOTests()
        {
            // The program's connectors allocate the routables of their range of the card's I/O.
            var range = new IndexedIORange(Card, 0, 16);
            RoutableDspCardInput.Allocate(range.Inputs);
            RoutableDspCardOutput.Allocate(range.Outputs);

            // The device environment starts the router; MEF hands the streamer to the routing engine.
            RoutingFixture.Router.RouteStreamer.ToString();
            DspSignalRouter.Instance.ToString();
            Streamer = new CompositionContainer(new TypeCatalog(typeof(DspAudioSignalStreamer))).GetExportedValue<DspAudioSignalStreamer>();
            NetManager.Instance.Domains.Register(Dsp);
            RoutingFixture.Router.RouteStreamer.RegisterStreamingNode(RoutingFixture.Nodes.BuildNode(Dsp));
            SignalTypeStreamerRegistry.Instance.RegisterSignalStreamer(Streamer);
            SignalTypeStreamerRegistry.Instance.AssociateStreamerWithHost(Dsp.Address.HostID, Streamer);
        }

        /// <summary>Registers the card's input and output of one index on a sub-host of their own.</summary>
        private static CardIo AddCardIo(ushort subHostIndex, int cardIndex)
        {
            var io = new CardIo { SubHost = new SubHost(Dsp, subHostIndex, "Card " + subHostIndex) };
            var slot = new Slot(io.SubHost, 1, "1");
            io.InputIo = new Io(slot, 1, IoStyle.Source, "In", Signals.Audio, 1);
            io.OutputIo = new Io(slot, 2, IoStyle.Destination, "Out", Signals.Audio, 1);
            io.Input = new Component(io.InputIo, 1, "1", Signals.Audio, 1);
            io.Output = new Component(io.OutputIo, 1, "1", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(io.SubHost);
            io.Source = RoutableDspCardInput.Get(Card.Inputs[cardIndex]);
            io.Dest = RoutableDspCardOutput.Get(Card.Outputs[cardIndex]);
            Assert.True(DspIoRegistry.Instance.Sources.Register(io.Source, io.InputIo));
            Assert.True(DspIoRegistry.Instance.Dests.Register(io.Dest, io.OutputIo));
            return io;
        }

        private static string Type(params string[] lines)
        {
            return InterpTests.RunLines(interp => interp.CmdInterpLoop(), lines);
        }

        [Fact]
        public void A_routed_card_output_takes_the_inputs_slot_follows_it_and_is_reset_when_the_route_is_unmade()
        {
            var io = AddCardIo(0x61, 1);
            Card.Inputs[1].Connect(7);

            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(io.Input, io.Output));
            Assert.Equal(IoStartSlot + 7, Card.Outputs[1].InputRoute);

            // The input is moved to another slot: the output it feeds follows.
            Card.Inputs[1].Connect(9);
            Assert.Equal(IoStartSlot + 9, Card.Outputs[1].InputRoute);

            RoutingFixture.Router.RoutingServer.UnmakeRoutes(io.Input.Address, io.Output.Address, "test");
            Assert.Equal(Silence, Card.Outputs[1].InputRoute);
            Card.Inputs[1].Connect(3);
            Assert.Equal(Silence, Card.Outputs[1].InputRoute);
        }

        [Fact]
        public void A_destination_fed_anew_leaves_its_old_source_and_a_deregistered_source_is_no_longer_followed()
        {
            var first = AddCardIo(0x62, 2);
            var second = AddCardIo(0x63, 3);
            Card.Inputs[2].Connect(20);
            Card.Inputs[3].Connect(30);
            IStreamsSignalTypes streamer = Streamer;
            var dspId = Dsp.Address.HostID;

            Assert.Equal(Result.Ok, streamer.ConfigureInternal(StateChange.Start, new InternalStream(dspId, dspId, Signals.Audio, first.Input.Address, first.Output.Address)));
            Assert.Equal(Result.Ok, streamer.ConfigureInternal(StateChange.Start, new InternalStream(dspId, dspId, Signals.Audio, second.Input.Address, first.Output.Address)));
            Assert.Equal(IoStartSlot + 30, Card.Outputs[2].InputRoute);

            // The first input no longer feeds the output.
            Card.Inputs[2].Connect(21);
            Assert.Equal(IoStartSlot + 30, Card.Outputs[2].InputRoute);

            Assert.True(DspIoRegistry.Instance.Sources.Deregister(second.Source));
            Card.Inputs[3].Connect(31);
            Assert.Equal(IoStartSlot + 30, Card.Outputs[2].InputRoute);
        }

        [Fact]
        public void A_deregistered_source_leaves_the_other_legs_of_its_destination_to_their_sources()
        {
            var first = AddCardIo(0x6A, 10);
            var second = AddCardIo(0x6B, 11);
            var third = AddCardIo(0x6C, 12);
            Card.Inputs[10].Connect(60);
            Card.Inputs[11].Connect(70);
            Card.Inputs[12].Connect(80);
            var subHost = new SubHost(Dsp, 0x6D, "Two legs");
            var outIo = new Io(new Slot(subHost, 1, "1"), 2, IoStyle.Destination, "Out", Signals.Audio, 2);
            var leg0 = new Component(outIo, 1, "1", Signals.Audio, 1);
            var leg1 = new Component(outIo, 2, "2", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(subHost);
            var dest = new TwoLegDest();
            Assert.True(DspIoRegistry.Instance.Dests.Register(dest, outIo));
            IStreamsSignalTypes streamer = Streamer;
            var dspId = Dsp.Address.HostID;

            Assert.Equal(Result.Ok, streamer.ConfigureInternal(StateChange.Start, new InternalStream(dspId, dspId, Signals.Audio, first.Input.Address, leg0.Address)));
            Assert.Equal(Result.Ok, streamer.ConfigureInternal(StateChange.Start, new InternalStream(dspId, dspId, Signals.Audio, second.Input.Address, leg1.Address)));
            Assert.Equal(new[] { IoStartSlot + 60, IoStartSlot + 70 }, dest.Slots);

            // The source of leg 0 goes; leg 1 is still fed by the second input, so feeding it anew
            // from the third takes it from the second, whose next slot no longer reaches it.
            Assert.True(DspIoRegistry.Instance.Sources.Deregister(first.Source));
            Assert.Equal(Result.Ok, streamer.ConfigureInternal(StateChange.Start, new InternalStream(dspId, dspId, Signals.Audio, third.Input.Address, leg1.Address)));
            Card.Inputs[11].Connect(71);
            Assert.Equal(IoStartSlot + 80, dest.Slots[1]);
        }

        [Fact]
        public void The_streamer_refuses_unknown_ends_and_routes_external_streams_through_the_slot_assignments()
        {
            var io = AddCardIo(0x64, 4);
            Card.Inputs[4].Connect(40);
            IStreamsSignalTypes streamer = Streamer;
            var dspId = Dsp.Address.HostID;
            var unknown = new Address(new HostID(0x0611));

            Assert.Equal(Result.UnknownSource, streamer.ConfigureInternal(StateChange.Start, new InternalStream(dspId, dspId, Signals.Audio, unknown, io.Output.Address)));
            Assert.Equal(Result.UnknownDestination, streamer.ConfigureInternal(StateChange.Start, new InternalStream(dspId, dspId, Signals.Audio, io.Input.Address, unknown)));
            Assert.Equal(Result.UnknownDestination, streamer.ConfigureInternal(StateChange.Stop, new InternalStream(dspId, dspId, Signals.Audio, io.Input.Address, unknown)));

            // The card's network terminal: what slot 1 receives is the assigned input, delivered to the
            // output; what slot 1 transmits, from the input, is taken by the assigned output.
            var terminal = new Terminal(dspId, 4);
            var rx = new TerminalSpecifier(terminal, 1, null, io.Output.Address);
            var tx = new TerminalSpecifier(terminal, 1, null, io.Input.Address);
            var terminalStream = new TerminalStream(dspId, Signals.Audio, rx);
            var originStream = new OriginStream(dspId, Signals.Audio, tx);
            Assert.Equal(Result.UnknownSource, streamer.ConfigureThroughToTerminal(StateChange.Start, null, terminalStream));
            Assert.Equal(Result.UnknownDestination, streamer.ConfigureOriginToThrough(StateChange.Start, originStream, null));
            Assert.False(DspIoRegistry.Instance.IsStreamUsingAddress(terminalStream, io.Input.Address));

            DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(terminal, new IDspSource[] { io.Source });
            DspAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(terminal, new IDspDest[] { io.Dest });
            Assert.True(DspIoRegistry.Instance.IsStreamUsingAddress(terminalStream, io.Input.Address));
            Assert.True(DspIoRegistry.Instance.IsStreamUsingAddress(originStream, io.Output.Address));

            // The assigned input feeds the terminal's destination, the output of the card here.
            Assert.Equal(Result.Ok, streamer.ConfigureThroughToTerminal(StateChange.Start, null, terminalStream));
            Assert.Equal(IoStartSlot + 40, Card.Outputs[4].InputRoute);
            Assert.Equal(Result.Ok, streamer.ConfigureOriginToThrough(StateChange.Stop, originStream, null));
            Assert.Equal(Silence, Card.Outputs[4].InputRoute);
            Assert.Equal(Result.Ok, streamer.ConfigureOriginToThrough(StateChange.Start, originStream, null));
            Assert.Equal(IoStartSlot + 40, Card.Outputs[4].InputRoute);
            Assert.Equal(Result.Ok, streamer.ConfigureThroughToTerminal(StateChange.Stop, null, terminalStream));
            Assert.Equal(Silence, Card.Outputs[4].InputRoute);

            // Streams with no DSP leg have nothing to do.
            Assert.Equal(Result.Ok, streamer.ConfigureOriginToTerminal(StateChange.Start, originStream, terminalStream));
        }

        [Fact]
        public void The_DSPIO_commands_list_the_routables_of_a_domain_their_routes_and_their_terminal_slots()
        {
            var io = AddCardIo(0x65, 5);
            var other = AddCardIo(0x66, 6);
            Card.Inputs[5].Connect(50);
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(io.Input, other.Output));
            // Terminals are those of the network's connections: the desk's link to the side box.
            DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(new Terminal(RoutingFixture.DeskId, 2), new IDspSource[] { io.Source });
            string inName = NetManager.Instance.Domains.Lookup(io.Input.Address).ToString();
            string outName = NetManager.Instance.Domains.Lookup(other.Output.Address).ToString();

            string output = Type("DSPIO.Routables \"" + NetManager.Instance.Domains.Lookup(io.SubHost.Address) + "\"");
            Assert.Contains("Sources:", output);
            Assert.Contains(inName + " (" + io.Source + " [leg 0])", output);
            Assert.Contains("Destinations:", output);

            // The card I/O is numbered from 1.
            output = Type("DSPIO.Routables -i 7 -d", "DSPIO.Routables -i 0 -s", "DSPIO.Routables nowhere");
            Assert.Contains(other.Dest + " := \"" + NetManager.Instance.Domains.Lookup(other.OutputIo.Address) + "\"", output);
            Assert.Contains("No DSP card input is associated with index 0", output);
            Assert.Contains("Error: could not resolve domain name \"nowhere\"", output);

            output = Type("DSPIO.Signalroutes \"" + NetManager.Instance.Domains.Lookup(io.SubHost.Address) + "\" -s",
                "DSPIO.Signalroutes \"" + NetManager.Instance.Domains.Lookup(other.SubHost.Address) + "\" -d");
            Assert.Contains("From " + NetManager.Instance.Domains.Lookup(io.InputIo.Address) + ":", output);
            Assert.Contains(" 0 -> " + outName + " (" + other.Dest + " [leg 0])", output);
            Assert.Contains("To " + NetManager.Instance.Domains.Lookup(other.OutputIo.Address) + ":", output);
            Assert.Contains(" 0 <- " + inName + " (" + io.Source + " [leg 0])", output);

            output = Type("DSPIO.Termslot Desk 2");
            Assert.Contains("Number of DSP source assignments: 1", output);
            Assert.Contains(io.Source.ToString(), output);
        }
    }
}
