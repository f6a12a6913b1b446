using System;
using System.Threading;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.SnmpService;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.Tests.NetworkDatabase;
using PRIRORA.Tests.NetworkServiceManager;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.SnmpService
{
    /// <summary>
    /// The SNMP service as a console runs it (one manager per process, on net.tcp at this machine's
    /// address), and one client manager that pushes this process's health sources to it.
    /// </summary>
    internal static class Snmp
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(40);

        public static int Polls;

        private static readonly Lazy<SnmpServiceClientManager> s_client = new Lazy<SnmpServiceClientManager>(() =>
        {
            LoopbackHostProvider.Install();
            new SnmpServiceManager();
            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            Assert.True(DiscoverableNetworkDatabase.Learns(() => SnmpEndpoint() != null));

            var client = new SnmpServiceClientManager(Component);
            client.RegisterRemoteDataSource(SysHealthInfoType.Member2CpuTemperature, () =>
            {
                Interlocked.Increment(ref Polls);
                return new SysHealthFloatData(52.5f);
            });
            return client;
        });

        public static NetworkComponentType Component => NetworkDatabaseLib.NetworkDatabase.Instance.ComponentType;

        public static SnmpServiceClientManager Client => s_client.Value;

        public static Uri SnmpEndpoint() =>
            NetworkConnectionManager.Instance.GetEndpointForComponentAndService(Component, typeof(ISnmpService).ToString(), null);
    }

    [Collection("HostNetwork")]
    public class SnmpServiceTests
    {
        /// <summary>
        /// The client manager polls once when it is made, and again every 5 s only once it has
        /// connected to the service, so a second poll shows the connection. Under Mono the health
        /// data then fails to serialize (see README), so what the service does with it is tested
        /// below through the contract.
        /// </summary>
        [Fact]
        public void TheClientManagerConnectsToTheServiceAndPollsItsSources()
        {
            var client = Snmp.Client;

            Assert.True(DiscoverableNetworkDatabase.WaitFor(() => Volatile.Read(ref Snmp.Polls) >= 2, Snmp.Timeout));
        }

        [Fact]
        public void HealthDataSentToTheServiceGoesIntoTheCache()
        {
            ISnmpService service = new global::PRIRORA.SnmpService.SnmpService();

            service.SendData(SysHealthInfoType.Member2MeterBridgeCpuTemperature, new SysHealthFloatData(47.25f));

            Assert.Equal(47.25f, Assert.IsType<SysHealthFloatData>(DataCache.Instance.GetCachedData(SysHealthInfoType.Member2MeterBridgeCpuTemperature)).FloatValue);
        }

        [Fact]
        public void TheClientFindsTheServiceWhateverMachineIsChosenForItsComponent()
        {
            var client = Snmp.Client;
            var manager = NetworkConnectionManager.Instance;
            try
            {
                // Other tests of the collection move this machine's services, so the database learns them again.
                Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
                Assert.True(DiscoverableNetworkDatabase.Learns(() => Snmp.SnmpEndpoint() != null));
                manager.SetNoMachineMachineForComponentType(Snmp.Component);

                // The database may drop and learn this machine's services again meanwhile.
                Assert.True(DiscoverableNetworkDatabase.Learns(() => Snmp.SnmpEndpoint() != null));
                Assert.Null(manager.GetEndpointForComponentAndService(Snmp.Component, typeof(IInformationService).ToString(), null));
            }
            finally
            {
                manager.ClearMachineIpAddressForComponentType(Snmp.Component);
            }
        }
    }

    /// <summary>A refused registration fails an assertion, which writes to the console.</summary>
    [Collection("Console")]
    public class SnmpDataSourceTests
    {
        [Fact]
        public void ASecondSourceForOneKindOfDataIsRefused()
        {
            Snmp.Client.RegisterRemoteDataSource(SysHealthInfoType.Member2StorageUsage, () => new SysHealthIntData(10));

            Assert.Throws<PriroraAssert.PriroraAssertionFailureException>(() =>
                Snmp.Client.RegisterRemoteDataSource(SysHealthInfoType.Member2StorageUsage, () => new SysHealthIntData(20)));
        }
    }
}
