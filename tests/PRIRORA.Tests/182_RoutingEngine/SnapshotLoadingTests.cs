using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using Xunit;
using static PRIRORA.Tests.RoutingEngine.RoutingFixture;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// The routes saved in a routing snapshot (the show's "Routes" item) made again by its load.
    /// </summary>
    [Collection("Routing engine")]
    public class SnapshotLoadingTests
    {
        [Fact]
        public void LoadingASnapshotRemakesItsRoutesAndTellsWhileItLoads()
        {
            var here = (Host)NetManager.Instance.Domains.GetDomain(new Address(NetManager.Instance.LocalId));
            var slot = new Slot(LocalSubHost(here, 1, "Local"), 9, "Snapshot");
            var input = new Component(new Io(slot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1), 1, "In", Signals.Audio, 1);
            var output = new Component(new Io(slot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1), 1, "Out", Signals.Audio, 1);
            NetManager.Instance.Domains.Register(slot);
            try
            {
                Assert.Equal(new[] { Result.Ok }, Make(input, output));
                PRIRORA.RoutingEngine.Router.Snapshot snapshot = RoutingFixture.Snapshotter.CurrentSnapshot;
                RoutingFixture.Router.RoutingServer.UnmakeRoutes(input.Address, output.Address, "test");
                Assert.Null(Find(input, output));

                SnapshotLoader loader = SnapshotLoaders.GetSnapshotLoader(SnapshotLoadMode.Standard);
                var states = new List<bool>();
                var failed = new List<Route>();
                void OnLoading(object sender, System.EventArgs e)
                {
                    states.Add(loader.IsLoadingSnapshot);
                }
                loader.IsLoadingSnapshotChanged += OnLoading;
                try
                {
                    RoutingFixture.Snapshotter.LoadSnapshot(snapshot, SnapshotLoadMode.Standard, failed.Add);
                }
                finally
                {
                    loader.IsLoadingSnapshotChanged -= OnLoading;
                }

                Route remade = Find(input, output);
                Assert.NotNull(remade);
                Assert.Equal(Route.Activity.Active, remade.ActivityStatus);
                Assert.DoesNotContain(failed, route => route.Destination.Address == output.Address);
                Assert.Equal(new[] { true, false }, states);
                Assert.False(loader.IsLoadingSnapshot);
            }
            finally
            {
                RoutingFixture.Router.RoutingServer.UnmakeRoutes(input.Address, output.Address, "test");
                NetManager.Instance.Domains.Deregister(slot.Address).ToArray();
            }
        }
    }
}
