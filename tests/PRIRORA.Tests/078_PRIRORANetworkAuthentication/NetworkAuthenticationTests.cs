using System;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkAuthentication;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Tests.NetworkDatabase;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.NetworkAuthentication
{
    [Collection("Authentication network")]
    public class AuthenticationClientTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        static AuthenticationClientTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        /// <summary>
        /// Mono's WCF cannot connect over net.pipe, where the network database prefers it for this
        /// machine's components: the services here are offered over net.tcp only.
        /// </summary>
        private static void PipeServicesClosed()
        {
            foreach (var service in NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Where(s => !s.ProvidesTcpIpEndpoint()))
            {
                service.CloseService();
            }
        }

        [Fact]
        public void AMachineOfOurGroupLogsInWithTheServiceAndLeavesWhenTheServerAsks()
        {
            var database = AuthenticationDatabase.Instance;
            database.StartAuthenticationService();
            Assert.NotNull(DiscoverableNetworkDatabase.InformationEndpoint);
            PipeServicesClosed();
            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            var client = NetworkAuthenticationClient.Instance;
            var component = NetworkDatabaseLib.NetworkDatabase.Instance.ComponentType;
            var askedToGo = new ManualResetEventSlim();
            EventHandler<DisconnectEventArgs> onDisconnect = (sender, e) => askedToGo.Set();
            client.PleaseDisconnect += onDisconnect;
            try
            {
                Assert.True(client.AuthenticateWithComponent("127.0.0.1", component, out _));
                Assert.True(client.ConnectedAndAuthenticating("127.0.0.1", component));
                var subscriber = database.GetAuthenticatingClients().Single(s => s.IpAddress == "127.0.0.1" && s.NetworkComponentType == component);
                Assert.True(subscriber.ConnectionAccepted);
                Assert.True(database.CheckKeyValidity("127.0.0.1", component, subscriber.Key.Value));
                database.RequestDisconnection("127.0.0.1", component.ToString());

                Assert.True(askedToGo.Wait(Timeout));
                Assert.True(DiscoverableNetworkDatabase.WaitFor(() => !database.GetAuthenticatingClients().Any(s => s.IpAddress == "127.0.0.1" && s.NetworkComponentType == component), Timeout));
            }
            finally
            {
                client.PleaseDisconnect -= onDisconnect;
            }
        }
    }
}

namespace PRIRORA.Tests.NetworkAuthentication
{
    /// <summary>
    /// The server's rules, as the service calls them, for machines that are not on the network.
    /// </summary>
    [Collection("Console")]
    public class AuthenticationDatabaseTests
    {
        static AuthenticationDatabaseTests()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private static AuthenticatingSubscriberInformation Subscriber(string ipAddress, NetworkComponentType type)
        {
            return AuthenticationDatabase.Instance.GetAuthenticatingClients().Single(s => s.IpAddress == ipAddress && s.NetworkComponentType == type);
        }

        [Fact]
        public void AMadeUpPasswordOrKeyGetsNoConnectionEvenOnceTheMachineIsAccepted()
        {
            var database = AuthenticationDatabase.Instance;
            const string ipAddress = "127.0.0.21";
            var type = NetworkComponentType.LiveTabletBridge;

            Assert.True(database.IsPasswordNeeded(ipAddress, type));
            Assert.False(database.CheckPasswordValidity(ipAddress, type, "made-up password"));
            Assert.False(Subscriber(ipAddress, type).PasswordAttemptValid);

            database.AllowConnection(ipAddress, type, 1);
            Assert.Null(database.GetKeyForIpAddressWithPassword(ipAddress, type, "made-up password"));
            Assert.Null(database.GetKeyForIpAddress(ipAddress, type));
            Assert.False(database.CheckKeyValidity(ipAddress, type, 12345));
            Assert.Null(Subscriber(ipAddress, type).Key);
        }

        [Fact]
        public void AnAutoConnectComponentTypeGetsOneKeyWithoutAPassword()
        {
            var database = AuthenticationDatabase.Instance;
            const string ipAddress = "127.0.0.22";
            var type = NetworkComponentType.BroadcastTinyScreen;
            database.SetAutoConnectForComponentType(type);

            Assert.False(database.IsPasswordNeeded(ipAddress, type));
            var key = database.GetKeyForIpAddress(ipAddress, type);

            Assert.NotNull(key);
            Assert.Equal(key, database.GetKeyForIpAddress(ipAddress, type));
            Assert.True(database.CheckKeyValidity(ipAddress, type, key.Value));
            Assert.False(database.CheckKeyValidity(ipAddress, type, unchecked(key.Value + 1)));
        }

        [Fact]
        public void ANewSessionOfTheSameMachineStartsUnacceptedWhileTheSameSessionKeepsItsSlot()
        {
            var database = AuthenticationDatabase.Instance;
            const string ipAddress = "127.0.0.23";
            var type = NetworkComponentType.LiveMetersDisplay;
            database.AllowConnection(ipAddress, type, 2);

            database.Subscribe(ipAddress, type, 7);
            Assert.False(Subscriber(ipAddress, type).ConnectionAccepted);
            Assert.Null(database.GetConnectionIndex(ipAddress, type));

            database.AllowConnection(ipAddress, type, 2);
            database.Subscribe(ipAddress, type, 7);
            Assert.True(Subscriber(ipAddress, type).ConnectionAccepted);
            Assert.Equal(2, database.GetConnectionIndex(ipAddress, type));

            database.Unsubscribe(ipAddress, type);
            Assert.DoesNotContain(database.GetAuthenticatingClients(), s => s.IpAddress == ipAddress);
        }

        [Fact]
        public void TheConsoleAcceptsAWaitingSubscriberByItsKey()
        {
            var database = AuthenticationDatabase.Instance;
            const string ipAddress = "127.0.0.25";
            var type = NetworkComponentType.LiveChannelView;
            database.Subscribe(ipAddress, type, 3);
            Assert.False(Subscriber(ipAddress, type).ConnectionAccepted);

            var output = PRIRORA.Tests.CmdInterp.InterpTests.RunLines(interp => interp.CmdInterpLoop(), "Network.AUthDatabase.ACcept " + ipAddress + type);

            Assert.Contains("Accepted subscriber with key \"127.0.0.25LiveChannelView\"", output);
            Assert.True(Subscriber(ipAddress, type).ConnectionAccepted);
        }

        [Fact]
        public void ABannedMachineStaysBannedForTheNextStartUntilUnbanned()
        {
            var banned = BannedClients.Instance;
            banned.Ban("127.0.0.24", "Desk");
            try
            {
                Assert.True(banned.Banned("127.0.0.24"));
                Assert.Equal("Desk", new BannedClients().GetCopyOfBannedMachines()["127.0.0.24"].MachineName);
            }
            finally
            {
                banned.Unban("127.0.0.24");
            }

            Assert.False(banned.Banned("127.0.0.24"));
            Assert.False(new BannedClients().Banned("127.0.0.24"));
        }

        [Fact]
        public void ABanIsSavedAfterAMalformedListFailedToLoad()
        {
            var banned = BannedClients.Instance;
            Directory.CreateDirectory(SystemFilePaths.ConfigFileDir);
            // The list's file name, as BannedClients builds it.
            var file = SystemFilePaths.ConfigFileDir + "\\BannedClients.xml";
            var old = File.Exists(file) ? File.ReadAllText(file) : null;
            try
            {
                File.WriteAllText(file, "<BannedClientsMemento><BannedClients>");
                banned.LoadBannedClientList();

                banned.Ban("127.0.0.26", "Stage");

                Assert.Contains("127.0.0.26", File.ReadAllText(file));
            }
            finally
            {
                banned.Unban("127.0.0.26");
                if (old != null)
                    File.WriteAllText(file, old);
            }
        }
    }
}
