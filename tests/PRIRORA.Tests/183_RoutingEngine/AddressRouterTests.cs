using System;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.RoutingEngine;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine.ClientServices
{
    /// <summary>
    /// The address router, as the event manager copies a duplicated event's MIDI routes with it:
    /// made on some addresses and the routing engine's router, it routes them with subject
    /// addresses, paired by position (the addresses' I/O style says which side they are), and
    /// unmakes the routes again.
    /// The network is a host "RouterRack" with one input and two outputs; each test leaves it
    /// unrouted.
    /// </summary>
    [Collection("Routing engine")]
    public class AddressRouterTests
    {
        private sealed class Rack
        {
            public Host Host;
            public Component Input, Main, Aux;

            public Rack()
            {
                Host = new Host(new HostID(0x1832), "RouterRack");
                var slot = new Slot(new SubHost(Host, 1, "Local"), 1, "1");
                var inputs = new Io(slot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1);
                var outputs = new Io(slot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1);
                Input = new Component(inputs, 1, "In", Signals.Audio, 1);
                Main = new Component(outputs, 1, "Main", Signals.Audio, 1);
                Aux = new Component(outputs, 2, "Aux", Signals.Audio, 1);
                NetManager.Instance.Domains.Register(Host);
                RoutingFixture.Router.RouteStreamer.RegisterStreamingNode(RoutingFixture.Nodes.BuildNode(Host));
            }

            public void Unroute()
            {
                foreach (var output in new[] { Main, Aux })
                {
                    if (RoutingFixture.Find(Input, output) != null)
                    {
                        RoutingFixture.Router.RoutingServer.UnmakeRoutes(Input.Address, output.Address, "test");
                    }
                }
            }
        }

        private static readonly Lazy<Rack> s_rack = new Lazy<Rack>(() => new Rack());

        private static void WithRack(Action<Rack> use)
        {
            var rack = s_rack.Value;
            try
            {
                use(rack);
            }
            finally
            {
                rack.Unroute();
            }
        }

        [Fact]
        public void AnInputsRouterRoutesItToTheSubjectOutput()
        {
            WithRack(rack =>
            {
                var router = new AddressRouter(new[] { rack.Input.Address }, RoutingFixture.Router);

                var results = router.MakeRoutes(new[] { rack.Main.Address }, null);

                Assert.Equal(new[] { Result.Ok }, results);
                Assert.NotNull(RoutingFixture.Find(rack.Input, rack.Main));
                Assert.Null(RoutingFixture.Find(rack.Input, rack.Aux));
            });
        }

        [Fact]
        public void AnOutputsRouterRoutesTheSubjectInputsToIt()
        {
            WithRack(rack =>
            {
                var router = new AddressRouter(new[] { rack.Aux.Address }, RoutingFixture.Router);

                var results = router.MakeRoutes(new[] { rack.Input.Address }, RoutingBehaviour.DefaultBehaviour);

                Assert.Equal(new[] { Result.Ok }, results);
                Assert.NotNull(RoutingFixture.Find(rack.Input, rack.Aux));
                Assert.Null(RoutingFixture.Find(rack.Input, rack.Main));
            });
        }

        [Fact]
        public void UnmakingRoutesTakesOnlyThoseToTheNamedSubjects()
        {
            WithRack(rack =>
            {
                var router = new AddressRouter(new[] { rack.Input.Address, rack.Input.Address }, RoutingFixture.Router);
                Assert.Equal(new[] { Result.Ok, Result.Ok }, router.MakeRoutes(new[] { rack.Main.Address, rack.Aux.Address }, null));

                var results = router.UnmakeRoutes(new[] { rack.Aux.Address }, "test").ToArray();

                Assert.Single(results);
                Assert.Null(RoutingFixture.Find(rack.Input, rack.Aux));
                Assert.NotNull(RoutingFixture.Find(rack.Input, rack.Main));
            });
        }

        [Fact]
        public void UnmakingAllRoutesClearsTheClientsRoutesOfTheAddresses()
        {
            WithRack(rack =>
            {
                var router = new AddressRouter(new[] { rack.Input.Address, rack.Input.Address }, RoutingFixture.Router);
                Assert.Equal(new[] { Result.Ok, Result.Ok }, router.MakeRoutes(new[] { rack.Main.Address, rack.Aux.Address }, null));

                router.UnmakeAllRoutes().ToArray();

                Assert.Null(RoutingFixture.Find(rack.Input, rack.Main));
                Assert.Null(RoutingFixture.Find(rack.Input, rack.Aux));
            });
        }

        [Fact]
        public void ARouterOnAddressesOfNoIoStyleRefusesToMakeRoutes()
        {
            var rack = s_rack.Value;
            var router = new AddressRouter(new[] { rack.Host.Address }, RoutingFixture.Router);

            Assert.Throws<ArgumentException>(() => router.MakeRoutes(new[] { rack.Main.Address }, null));
        }
    }
}
