using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.RoutingEngine.Snapshotting;
using PRIRORA.TempestDante.IODevice.Routing;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.WelveZo.Device.TxBuffering;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODeviceRouting
{
    /// <summary>
    /// The part's TX buffering request while the routing engine loads a snapshot.
    /// </summary>
    [Collection("Routing engine")]
    public class SnapshotLoadingTxBufferingTests
    {
        [Fact]
        public void BufferingIsRequestedWhileASnapshotLoadsAndReleasedAfter()
        {
            Type type = typeof(DanteDeviceAudioSource).Assembly.GetType("PRIRORA.TempestDante.IODevice.Routing.SnapshotLoadingTxBufferingRequester", true);
            var requester = (IRequestsGlobalRenraTroTxBuffering)Activator.CreateInstance(type,
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { RoutingFixture.SnapshotLoaders }, null);
            var states = new List<bool>();
            requester.RequestedStateChanged += (sender, e) => states.Add(requester.RequestedState);

            RoutingFixture.Snapshotter.LoadSnapshot(RoutingFixture.Snapshotter.CurrentSnapshot, SnapshotLoadMode.Standard, route => { });

            Assert.Equal(new[] { true, false }, states);
            Assert.False(requester.RequestedState);
        }
    }
}
