using System.Collections.Generic;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.Tests.RoutingEngine;
using Xunit;

namespace PRIRORA.Tests.IOActionManagement
{
    /// <summary>
    /// A cue's output actions routed to another cue's input actions, as the program joins them: the
    /// routable source of each configured output action and the routable destination of each input
    /// action are registered in their signal's I/O registry, and the routing server makes the route
    /// between them. Each test has its own sub-host on the routing fixture's Desk.
    /// </summary>
    [Collection("Routing engine")]
    public class RoutedActionsTests
    {
        static RoutedActionsTests()
        {
            // The fixture's composition of the router makes the streamer registry MEF fills.
            RoutingFixture.Router.RouteStreamer.ToString();
            SignalTypeStreamerRegistry.Instance.RegisterSignalStreamer(new MidiSignalStreamer());
            SignalTypeStreamerRegistry.Instance.RegisterSignalStreamer(new GpiSignalStreamer());
        }

        /// <summary>An output action's port (the source) and an input action's (the destination).</summary>
        private static Io[] AddPorts(ushort subHostIndex, Signals signal)
        {
            var subHost = new SubHost(RoutingFixture.Desk, subHostIndex, "Cues " + subHostIndex);
            var slot = new Slot(subHost, 1, "1");
            var ports = new[]
            {
                new Io(slot, 1, IoStyle.Source, "Output actions", signal, 1),
                new Io(slot, 2, IoStyle.Destination, "Input actions", signal, 1),
            };
            foreach (var port in ports)
                new Component(port, 1, "1", signal, 1);
            NetManager.Instance.Domains.Register(subHost);
            return ports;
        }

        private static Result[] Route(Io[] ports)
        {
            return RoutingFixture.Make(
                (Component)NetManager.Instance.Domains.GetDomain(ports[0].Address.CreateNested(1)),
                (Component)NetManager.Instance.Domains.GetDomain(ports[1].Address.CreateNested(1)));
        }

        [Fact]
        public void A_fired_MIDI_output_action_fires_the_MIDI_input_action_it_is_routed_to()
        {
            var ports = AddPorts(0x123, Signals.Midi);
            var fired = new List<InputDataEventArgs>();
            var message = MidiMessage.BuildControlChange(2, 7, 90);
            using (var outputs = new MultiOutputActionsConfiguration(2))
            using (var inputs = new MultiInputActionsConfiguration(2, (sender, e) => fired.Add(e)))
            {
                outputs.ConfigureAction(1, new MidiOutputActionEventArgs(message, true, false, false));
                inputs.ConfigureAction(1, new MidiInputActionEventArgs(MidiMessage.BuildControlChange(5, 7, 90), true, false, true));
                Assert.True(outputs.GetActionIsRoutable(1) && inputs.GetActionIsRoutable(1));
                Assert.True(MidiIoRegistry.Instance.Sources.Register((IMidiSource)outputs.GetRoutableSource(1), ports[0]));
                Assert.True(MidiIoRegistry.Instance.Dests.Register((IMidiDest)inputs.GetRoutableDest(1), ports[1]));
                Assert.Equal(new[] { Result.Ok }, Route(ports));

                outputs.FireAllActions(new bool[0]);

                // The input action answers on all channels, so channel 2's message fires it.
                Assert.Equal(message, fired.Single().Data);
                Assert.True(inputs.GetAction(1).HasFired);
                Assert.True(outputs.GetAction(1).HasFired);
            }
        }

        [Fact]
        public void A_fired_GPI_output_action_fires_the_GPI_input_action_waiting_for_its_edge()
        {
            var ports = AddPorts(0x124, Signals.Gpio);
            var fired = new List<InputDataEventArgs>();
            using (var outputs = new MultiOutputActionsConfiguration(1))
            using (var inputs = new MultiInputActionsConfiguration(1, (sender, e) => fired.Add(e)))
            {
                outputs.ConfigureAction(0, new GpioOutputActionEventArgs(new GpoCollection(new List<Gpo> { new Gpo(1, Gpo.State.On) }), true, false));
                inputs.ConfigureAction(0, new GpioInputActionEventArgs(new GpiCollection(new Gpi(1, Gpi.State.FallingEdge)), true, true));
                Assert.True(GpiIoRegistry.Instance.Sources.Register((IGpiSource)outputs.GetRoutableSource(0), ports[0]));
                Assert.True(GpiIoRegistry.Instance.Dests.Register((IGpiDest)inputs.GetRoutableDest(0), ports[1]));
                Assert.Equal(new[] { Result.Ok }, Route(ports));

                // A rising edge is not the falling edge the input action waits for.
                outputs.FireAction(0);
                Assert.Empty(fired);

                outputs.ConfigureAction(0, new GpioOutputActionEventArgs(new GpoCollection(new List<Gpo> { new Gpo(1, Gpo.State.Off) }), true, false));
                outputs.FireAction(0);
                outputs.FireAction(0);

                // The one-shot input action fired once and disarmed itself.
                Assert.Equal(Gpi.State.FallingEdge, ((GpiCollection)fired.Single().Data).GpiList.Single().Status);
                Assert.False(inputs.GetAction(0).Armed);
            }
        }
    }
}
