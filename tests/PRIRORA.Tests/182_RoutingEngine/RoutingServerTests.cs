using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using Permissions = PRIRORA.SolraLor.Permissions;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// Routes made and unmade through the routing server. Each test routes its own pair of
    /// channels: the router and its route database are one per process, as in the program.
    /// </summary>
    [Collection("Routing engine")]
    public class RoutingServerTests
    {
        [Fact]
        public void MakeRoutesMakesAnActiveRouteAndTellsItsClient()
        {
            Assert.Equal(new[] { Result.Ok }, Make(Mic, Speaker));

            var route = Find(Mic, Speaker);
            Assert.Equal(Route.Activity.Active, route.ActivityStatus);
            Assert.Equal(Route.Ownership.Owned, route.OwnershipStatus);
            Assert.Contains("made " + Mic.Address + ">" + Speaker.Address, Client.Events);
            Assert.Contains("initialised " + Mic.Address + ">" + Speaker.Address, Client.Events);
        }

        [Fact]
        public void ARouteToAnotherHostIsStreamedOverTheConnectionBetweenThem()
        {
            Assert.Equal(new[] { Result.Ok }, Make(Mic, Wedge));

            Assert.Equal(Route.Activity.Active, Find(Mic, Wedge).ActivityStatus);
            Assert.Contains("Start " + new Terminal(DeskId, 1) + " slot 1 > " + new Terminal(StageBox.Address.HostID, 1) + " slot 1", Streamer.ExternalChanges);
        }

        [Fact]
        public void MakeRoutesRefusesARouteBetweenIncompatibleSignals()
        {
            Assert.Equal(new[] { Result.IncompatibleSignals }, Make(Line, MidiOut));

            Assert.Null(Find(Line, MidiOut));
            Assert.DoesNotContain(Client.Events, e => e.EndsWith(">" + MidiOut.Address));
        }

        [Fact]
        public void AShadowRouteToAFullDestinationWithNoRouteOnItIsRecorded()
        {
            var shadowBox = new Host(new HostID(0x1824), "ShadowBox");
            var full = new Component(new Io(new Slot(new SubHost(shadowBox, 1, "Local"), 1, "1"), 1, IoStyle.Destination, "Outputs", Signals.Audio, 0), 1, "Full", Signals.Audio, 0);
            var permission = new Permissions.Permission(BackBox.Address, shadowBox.Address, Permissions.OwnerLevel.Guest, Permissions.Priority.Default, Permissions.ControlLevel.Limited);
            NetManager.Instance.Domains.Register(shadowBox);
            NetManager.Instance.Permissions.Register(permission);
            var specifier = new AddressedRoutesSpecifier(BackIn.Address, full.Address) { ClientId = BackBox.Address.HostID };
            try
            {
                Assert.Equal(Result.Ok, RoutingFixture.Router.RoutingServer.RecordShadowRoute(specifier, Signals.Audio, out Route replaced));

                Assert.Null(replaced);
                Assert.NotNull(Find(BackIn, full));
            }
            finally
            {
                RoutingFixture.Router.RoutingServer.DropRoutes(RouteDatabase.Instance.GetRoutesToOrFrom(full.Address).ToArray());
                NetManager.Instance.Permissions.Deregister(permission);
                NetManager.Instance.Domains.Deregister(shadowBox.Address).ToArray();
            }
        }

        [Fact]
        public void AHostsStreamersTakenFromTheRegistryStayAsTheyWereWhenAnotherIsAssociated()
        {
            var registry = Container.GetExportedValue<SignalTypeStreamerRegistry>();
            var host = new HostID(0x1825);
            var first = new IdleStreamer();
            var second = new IdleStreamer();
            registry.RegisterSignalStreamer(first);
            registry.RegisterSignalStreamer(second);
            registry.AssociateStreamerWithHost(host, first);

            var taken = registry.InternalSignalStreamersByHostId[host];
            registry.AssociateStreamerWithHost(host, second);

            Assert.Equal(new IStreamsSignalTypes[] { first }, taken);
            Assert.Equal(2, registry.InternalSignalStreamersByHostId[host].Count);
        }

        /// <summary>A streamer of no signal type, so no stream of the other tests is given to it.</summary>
        private sealed class IdleStreamer : IStreamsSignalTypes
        {
            public Signals SignalTypes => Signals.None;
            public bool SupportsInternalStreams => true;
            public INominatesStreams StreamsNominator => null;
            public Result ConfigureInternal(StateChange action, InternalStream internalStream) => Result.Ok;
            public Result ConfigureOriginToTerminal(StateChange action, OriginStream fromStream, TerminalStream toStream) => Result.Ok;
            public Result ConfigureThroughToTerminal(StateChange action, ThroughStream fromStream, TerminalStream toStream) => Result.Ok;
            public Result ConfigureOriginToThrough(StateChange action, OriginStream fromStream, ThroughStream toStream) => Result.Ok;
            public Result ConfigureThroughToThrough(StateChange action, ThroughStream fromStream, ThroughStream toStream) => Result.Ok;
        }

        [Fact]
        public void APathWithinOneHostIsDescribedAsInternal()
        {
            var path = new Path(PRIRORA.SolraLor.Signals.Audio, HereIn1.Address, HereOut.Address);

            string text = path.ToDecoratedString(PRIRORA.SolraLor.DecoratedStringFlags.Default);

            Assert.EndsWith("' [internal]", text);
            Assert.DoesNotContain("'' [internal]", text);
        }

        [Fact]
        public void ADestinationStaysRoutedWhileAnotherConsolesRouteOnTheSamePairRemains()
        {
            var here = (PRIRORA.SolraLor.Domains.Host)PRIRORA.SolraLor.NetManager.Instance.Domains.GetDomain(new PRIRORA.SolraLor.Address(PRIRORA.SolraLor.NetManager.Instance.LocalId));
            var slot = new PRIRORA.SolraLor.Domains.Slot(LocalSubHost(here, 1, "Local"), 10, "Summing");
            var input = new PRIRORA.SolraLor.Domains.Component(new PRIRORA.SolraLor.Domains.Io(slot, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Source, "Inputs", PRIRORA.SolraLor.Signals.Audio, 1), 1, "In", PRIRORA.SolraLor.Signals.Audio, 1);
            var output = new PRIRORA.SolraLor.Domains.Component(new PRIRORA.SolraLor.Domains.Io(slot, 2, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Destination, "Outputs", PRIRORA.SolraLor.Signals.Audio, 2), 1, "Out", PRIRORA.SolraLor.Signals.Audio, 2);
            PRIRORA.SolraLor.NetManager.Instance.Domains.Register(slot);
            try
            {
                Assert.Equal(new[] { Result.Ok }, Make(input, output));
                // The desk's console records its own route of the same pair; the summing output takes it.
                Assert.Equal(Result.Ok, RoutingFixture.Router.RoutingServer.RecordShadowRoute(new AddressedRoutesSpecifier(input.Address, output.Address) { ClientId = DeskId }, PRIRORA.SolraLor.Signals.Audio, out _));
                Route shadow = RouteDatabase.Instance.GetRoutesToOrFrom(output.Address).Single(route => route.ClientID == DeskId);

                RoutingFixture.Router.RoutingServer.DropRoutes(new[] { shadow });

                Assert.True(RouteDatabase.Instance.AddressIsRouted(output.Address));
                Assert.Equal(1u, RouteDatabase.Instance.GetNumRoutes(output.Address));
            }
            finally
            {
                RoutingFixture.Router.RoutingServer.UnmakeRoutes(RouteDatabase.Instance.GetRoutesToOrFrom(output.Address), "test");
                PRIRORA.SolraLor.NetManager.Instance.Domains.Deregister(slot.Address).ToArray();
            }
        }
    }
}
