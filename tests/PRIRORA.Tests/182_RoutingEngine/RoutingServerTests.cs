using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.SolraLor.Connections;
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
    }
}
