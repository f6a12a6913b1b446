using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// The rules a route request is weighed by: the specifier's own checks, duplicates, a full
    /// destination and the replace modes, routing inhibitors; and unmaking.
    /// </summary>
    [Collection("Routing engine")]
    public class RoutingRulesTests
    {
        [Fact]
        public void ASpecifierWithAnUnknownClientOrSourceIsRefused()
        {
            var unknownClient = new AddressedRoutesSpecifier(Mic.Address, Stage.Address) { ClientId = new HostID(0x777) };
            var unknownSource = new AddressedRoutesSpecifier(new Address(new HostID(0x778), 1, 1), Stage.Address);

            Assert.Equal(new[] { Result.UnknownClient }, RoutingFixture.Router.RoutingServer.MakeRoutes(unknownClient));
            Assert.Equal(new[] { Result.UnknownSource }, RoutingFixture.Router.RoutingServer.MakeRoutes(unknownSource));
            Assert.Null(Find(Mic, Stage));
        }

        [Fact]
        public void ASecondRequestForTheSameRouteIsADuplicateAndLeavesTheFirst()
        {
            Assert.Equal(new[] { Result.Ok }, Make(Playback, Recorder));
            var first = Find(Playback, Recorder);

            Assert.Equal(new[] { Result.DuplicateRoute }, Make(Playback, Recorder));
            Assert.Same(first, Find(Playback, Recorder));
        }

        [Fact]
        public void AFullDestinationIsReplacedOnlyWhenTheRequestSaysSo()
        {
            Assert.Equal(new[] { Result.Ok }, Make(Talkback, Monitor));

            Assert.Equal(new[] { Result.DuplicateRoute }, Make(Line, Monitor));
            Assert.NotNull(Find(Talkback, Monitor));

            Assert.Equal(new[] { Result.Ok }, Make(Line, Monitor, ReplaceMode.All));
            Assert.Null(Find(Talkback, Monitor));
            Assert.Equal(Route.Activity.Active, Find(Line, Monitor).ActivityStatus);
            Assert.Contains("unmade " + Talkback.Address + ">" + Monitor.Address, Client.Events);
        }

        [Fact]
        public void ReplacingExternalRoutesOnlyLeavesAFullDestinationOnTheLocalHostAlone()
        {
            Assert.Equal(new[] { Result.Ok }, Make(HereIn1, HereOut));

            Assert.Equal(new[] { Result.DuplicateRoute }, Make(HereIn2, HereOut, ReplaceMode.ExternalOnly));
            Assert.NotNull(Find(HereIn1, HereOut));
            Assert.Null(Find(HereIn2, HereOut));
        }

        [Fact]
        public void AnInhibitedRouteIsNotMadeAndItsInhibitorIsTold()
        {
            Assert.Equal(new[] { Result.Inhibited }, Make(Talkback, Headphones));

            Assert.Null(Find(Talkback, Headphones));
            Assert.Contains("inhibited " + Talkback.Address, HeadphonesInhibitor.Calls);
            Assert.Equal("cleanup", HeadphonesInhibitor.Calls.Last());
            Assert.DoesNotContain(Client.Events, e => e.EndsWith(">" + Headphones.Address));
        }

        [Fact]
        public void UnmakingARouteRemovesItStopsItsStreamAndTellsItsClient()
        {
            Assert.Equal(new[] { Result.Ok }, Make(Playback, Stage));
            int stops = Streamer.InternalChanges.Count(change => change == PRIRORA.RoutingEngine.Streaming.StateChange.Stop);

            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Router.RoutingServer.UnmakeRoutes(Playback.Address, Stage.Address, "test"));

            Assert.Null(Find(Playback, Stage));
            Assert.Contains("unmade " + Playback.Address + ">" + Stage.Address, Client.Events);
            Assert.Equal(stops + 1, Streamer.InternalChanges.Count(change => change == PRIRORA.RoutingEngine.Streaming.StateChange.Stop));
        }
    }
}
