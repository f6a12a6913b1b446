using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// The client's application network mode (ClientNetworkMode, which Connectivity makes): a new listener hears the
    /// current mode at once, then each change once; local mode carries this program's network index, remote mode the
    /// connection's, and leaving remote mode falls back to stand alone.
    /// </summary>
    public class ClientNetworkModeTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void ListenersHearTheModeAndEachChangeOnce()
        {
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            var networkMode = new ClientNetworkMode();
            var heard = new List<string>();
            EventHandler<AppNetworkModeValueEventArgs> listener = (sender, e) => heard.Add(e.ToString());

            networkMode.ModeChanged += listener;
            try
            {
                networkMode.SelectOnlineMode(3);
                networkMode.SelectOnlineMode(5);
                networkMode.LeaveOnlineMode();
                networkMode.SelectLocalMode();
            }
            finally
            {
                networkMode.ModeChanged -= listener;
            }

            int local = NetworkGroupManager.Instance.GetNetworkIndex();
            Assert.Equal(new[] { "Local " + local, "Remote 3", "StandAlone No connection index", "Local " + local }, heard);
            Assert.Equal(AppNetworkMode.Local, networkMode.CurrentMode);
        }
    }
}
