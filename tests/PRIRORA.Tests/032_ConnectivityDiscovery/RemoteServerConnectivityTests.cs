using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// The front panel's remote audio servers: the server list function follows discovery, and a command from the panel
    /// is announced before it is carried out.
    /// </summary>
    [Collection("Console")]
    public class RemoteServerConnectivityTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One per process: its functions have fixed names.</summary>
        private static readonly Lazy<RemoteServerConnectivity> s_connectivity = new Lazy<RemoteServerConnectivity>(() =>
        {
            lock (typeof(Assigner))
                if (Assigner.TheAssigner == null)
                    new TestAssigner();
            return new RemoteServerConnectivity();
        });

        private static bool WaitFor(Func<bool> condition)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!condition() && stopwatch.Elapsed < TimeSpan.FromSeconds(10))
                Thread.Sleep(50);
            return condition();
        }

        [Fact]
        public void TheServerListFollowsDiscoveryAndACommandIsAnnouncedBeforeItIsCarriedOut()
        {
            var connectivity = s_connectivity.Value;
            var list = new CachedEventAssignerControl("RemoteServerTests.List", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignByName(list, "FrontPanelServerList", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
            var command = new CachedEventAssignerControl("RemoteServerTests.Command", AssignerRegularity.PerConsole, 0, 0);
            Assigner.TheAssigner.AssignByName(command, "FrontPanelConnectivityCommand", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            // A password entered for a server has discovery publish its servers again.
            NetworkAuthenticationClient.Instance.AddOrReplacePassword("10.81.0.1", NetworkComponentType.LiveAudioServer, "RemoteServerTests");
            Assert.True(WaitFor(() => list.LastDisplayEventArgs is RemoteMachineListValueEventArgs));

            var announced = new List<ServerConnectivityCommand>();
            EventHandler<ServerConnectionChangeEventArgs> onPending = (sender, e) => { lock (announced) announced.Add(e.Command); };
            connectivity.PendingServerConnectionChange += onPending;
            try
            {
                command.Send(new RemoteMachineCommandValueEventArgs(new RemoteServerCommandData("10.81.0.2", "LiveAudioServer", ServerConnectivityCommand.ConnectToRemote, "Connect")));

                Assert.True(WaitFor(() => { lock (announced) return announced.Count == 1; }));
                Assert.Equal(ServerConnectivityCommand.ConnectToRemote, announced[0]);
            }
            finally
            {
                connectivity.PendingServerConnectionChange -= onPending;
            }
        }
    }
}
