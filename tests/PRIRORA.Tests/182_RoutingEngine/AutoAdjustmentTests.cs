using PRIRORA.RoutingEngine;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// The router keeps its routes in step with the network: a route is suspended while the hosts
    /// streaming it are offline and active again when they return; a streaming node that goes
    /// away takes the routes that visit it.
    /// </summary>
    [Collection("Routing engine")]
    public class AutoAdjustmentTests
    {
        [Fact]
        public void ARouteIsSuspendedWhileItsHostIsOfflineAndActiveAgainWhenItReturns()
        {
            Assert.Equal(new[] { Result.Ok }, Make(BackIn, BackOut));
            var route = Find(BackIn, BackOut);

            BackBox.NetStatus = PRIRORA.SolraLor.NetworkStatus.Offline;
            Assert.Equal(Route.Activity.Suspended, route.ActivityStatus);

            BackBox.NetStatus = PRIRORA.SolraLor.NetworkStatus.Online;
            Assert.Equal(Route.Activity.Active, route.ActivityStatus);
        }

        [Fact]
        public void RoutesVisitingAStreamingNodeAreDroppedWhenTheNodeGoes()
        {
            Assert.Equal(new[] { Result.Ok }, Make(Line, Fill));
            Assert.NotEmpty(RouteDatabase.Instance.GetRoutesVisitingNode(SideBox.Address.HostID));

            Assert.True(RoutingFixture.Router.RouteStreamer.DeregisterStreamingNode(SideBox.Address.HostID));

            Assert.Null(Find(Line, Fill));
            Assert.Empty(RouteDatabase.Instance.GetRoutesVisitingNode(SideBox.Address.HostID));
        }
    }
}
