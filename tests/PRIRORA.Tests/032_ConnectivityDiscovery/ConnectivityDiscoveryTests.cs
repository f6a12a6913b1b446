using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.CmdInterp;
using Xunit;

namespace PRIRORA.Tests.ConnectivityDiscovery
{
    /// <summary>
    /// The discovered audio servers: the "Connectivity.Discovery.Show" console command lists the name services and
    /// servers found, and a server that was never found is not removed.
    /// </summary>
    [Collection("Console")]
    public class ConnectivityDiscoveryTests
    {
        [Fact]
        public void TheShowCommandListsDiscoveredServicesAndServers()
        {
            _ = ConnectivityDiscoveryLib.ConnectivityDiscovery.Instance;

            var output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "Connectivity.Discovery.Show");

            Assert.Contains("Discovered Services:", output);
            Assert.Contains("Discovered Servers:", output);
        }

        [Fact]
        public void AServerNeverDiscoveredIsNotRemoved()
        {
            Assert.False(ConnectivityDiscoveryLib.ConnectivityDiscovery.Instance.RemoveConnection(new ServerConnectionData { Address = "net.tcp://10.80.0.1/IServerNameService" }));
        }
    }
}
