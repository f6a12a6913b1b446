using System.Collections.Generic;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.RoutingEngine;
using Xunit;

namespace PRIRORA.Tests.GpiIO
{
    /// <summary>
    /// GPI routing as the program joins it: GPI drivers and sources registered in the GPI I/O
    /// registry against their domains, and the GPI signal streamer, which MEF hands to the routing
    /// engine, carrying the routes the routing server makes between their pins. Each test has its
    /// own GPIO sub-host on the routing fixture's Desk.
    /// </summary>
    [Collection("Routing engine")]
    public class GpiRoutingTests
    {
        private sealed class TestInputDriver : InputDriverBase
        {
            public TestInputDriver() : base(2)
            {
            }

            public override int Index => 1;

            public void Apply(params Gpio[] states) => ApplyStates(new GpioCollection(states.ToList()));
        }

        private sealed class TestOutputDriver : OutputDriverBase
        {
            public readonly List<bool[]> Written = new List<bool[]>();

            public TestOutputDriver() : base(2)
            {
            }

            public override int Index => 1;

            protected override void UpdateHardware() => Written.Add(BoolStates);
        }

        static GpiRoutingTests()
        {
            // The fixture's composition of the router makes the streamer registry MEF fills.
            RoutingFixture.Router.RouteStreamer.ToString();
            SignalTypeStreamerRegistry.Instance.RegisterSignalStreamer(new GpiSignalStreamer());
        }

        private static Io AddPins(ushort subHostIndex, IoStyle style)
        {
            var subHost = new SubHost(RoutingFixture.Desk, subHostIndex, "GPIO " + subHostIndex);
            var pins = new Io(new Slot(subHost, 1, "1"), 1, style, "GPIO", Signals.Gpio, 1);
            new Component(pins, 1, "1", Signals.Gpio, 1);
            new Component(pins, 2, "2", Signals.Gpio, 1);
            NetManager.Instance.Domains.Register(subHost);
            return pins;
        }

        private static Component Pin(Io pins, ushort number)
        {
            return (Component)NetManager.Instance.Domains.GetDomain(pins.Address.CreateNested(number));
        }

        [Fact]
        public void A_routed_input_pin_sets_the_output_relay_it_feeds()
        {
            var inputs = AddPins(0x114, IoStyle.Source);
            var outputs = AddPins(0x115, IoStyle.Destination);
            var input = new TestInputDriver();
            var output = new TestOutputDriver();
            Assert.True(GpiIoRegistry.Instance.Sources.Register(input, inputs));
            Assert.True(GpiIoRegistry.Instance.Dests.Register(output, outputs));

            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(Pin(inputs, 2), Pin(outputs, 1)));
            input.Apply(new Gpio(1, Gpio.State.Set), new Gpio(2, Gpio.State.Set));

            Assert.Equal(new[] { true, false }, output.Written.Single());
            Assert.Equal(Gpio.State.Set, output.States.GpioList[0].Status);

            // Pin 1 feeds nothing; pin 2 opening opens the relay.
            input.Apply(new Gpio(1, Gpio.State.NotSet), new Gpio(2, Gpio.State.NotSet));
            Assert.Equal(new[] { false, false }, output.Written.Last());
            Assert.Equal(2, output.Written.Count);
        }

        [Fact]
        public void A_GPI_source_pulses_its_pins_into_the_destination_it_feeds()
        {
            var inputs = AddPins(0x116, IoStyle.Source);
            var outputs = AddPins(0x117, IoStyle.Destination);
            var source = new GpiSelriFen(1, 2);
            var dest = new GpiSignalDest(1, 2);
            Assert.True(GpiIoRegistry.Instance.Sources.Register(source, inputs));
            Assert.True(GpiIoRegistry.Instance.Dests.Register(dest, outputs));
            var detected = new List<GpiCollection>();
            dest.DetectedActivity += (sender, e) => detected.Add((GpiCollection)e.Data);
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(Pin(inputs, 1), Pin(outputs, 2)));

            source.GenerateOutput(new GpoCollection(new List<Gpo> { new Gpo(1, Gpo.State.On) }));

            Assert.Equal(Gpio.State.Set, dest.States.GpioList[1].Status);
            Assert.Equal(Gpio.State.Unknown, dest.States.GpioList[0].Status);
            Assert.Equal(Gpi.State.RisingEdge, detected.Single().GpiList.Single().Status);
        }

        [Fact]
        public void A_disposed_GPI_source_leaves_the_states_its_registry_reports()
        {
            var gone = new GpiSelriFen(1, 2);
            var kept = new GpiSelriFen(1, 2);
            gone.GenerateOutput(new GpoCollection(new List<Gpo> { new Gpo(1, Gpo.State.On) }));
            gone.Dispose();
            var reported = new List<int>();
            System.EventHandler<PRIRORA.NetworkTypes.GpiStatesListValueEventArgs> handler =
                (sender, e) => { lock (reported) reported.AddRange(e.GpiStates.Select(s => s.GpioPortUid)); };
            GpiSelriFenRegistry.Instance.StatesChanged += handler;

            kept.GenerateOutput(new GpoCollection(new List<Gpo> { new Gpo(1, Gpo.State.On) }));

            GpiSelriFenRegistry.Instance.StatesChanged -= handler;
            lock (reported)
            {
                Assert.Contains(kept.Uid, reported);
                Assert.DoesNotContain(gone.Uid, reported);
            }
        }
    }
}
