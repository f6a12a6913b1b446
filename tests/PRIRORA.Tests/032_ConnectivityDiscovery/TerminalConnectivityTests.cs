using System.Collections.Generic;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Tests.CmdInterp;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// TerminalConnectivity's "Connectivity.Connect" console commands point the AudioServer and the
    /// meter data manager at a machine, or at none.
    /// </summary>
    [Collection("Console")]
    public class TerminalConnectivityTests
    {
        static TerminalConnectivityTests()
        {
            new TerminalConnectivity();
        }

        [Fact]
        public void ConnectByIpMovesServerAndMetersThenDisconnectLeavesThemOnNoMachine()
        {
            var moved = new List<NetworkComponentType>();
            var dropped = new List<NetworkComponentType>();
            var manager = NetworkConnectionManager.Instance;
            System.EventHandler<ComponentEndpointChangedEventArgs> onMoved = (s, e) => moved.Add(e.Component);
            System.EventHandler<DisconnectFromComponentEventArgs> onDropped = (s, e) => dropped.Add(e.Component);
            manager.ComponentEndpointChanged += onMoved;
            manager.DisconnectFromComponent += onDropped;
            try
            {
                var output = InterpTests.RunLines(interp => interp.CmdInterpLoop(),
                    "Connectivity.Connect.ConnectIP 192.0.2.41", "Connectivity.Connect.Disconnect");

                Assert.Contains("Trying to connect to AudioServer with IP address 192.0.2.41", output);
                var expected = new HashSet<NetworkComponentType> { ConnectionUtilities.MyAudioServerType(), ConnectionUtilities.MyMeterDataManagerType() };
                Assert.Equal(expected, new HashSet<NetworkComponentType>(moved));
                Assert.Equal(expected, new HashSet<NetworkComponentType>(dropped));
            }
            finally
            {
                manager.ComponentEndpointChanged -= onMoved;
                manager.DisconnectFromComponent -= onDropped;
            }
        }

        [Fact]
        public void ConnectByAnIndexNoDiscoveredServerHoldsChangesNothing()
        {
            var changed = new List<NetworkComponentType>();
            System.EventHandler<ComponentEndpointChangedEventArgs> onMoved = (s, e) => changed.Add(e.Component);
            NetworkConnectionManager.Instance.ComponentEndpointChanged += onMoved;
            try
            {
                var output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "Connectivity.Connect.ConnectIndex 9999");

                Assert.Contains("Bad server index", output);
                Assert.Empty(changed);
            }
            finally
            {
                NetworkConnectionManager.Instance.ComponentEndpointChanged -= onMoved;
            }
        }
    }
}
