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
