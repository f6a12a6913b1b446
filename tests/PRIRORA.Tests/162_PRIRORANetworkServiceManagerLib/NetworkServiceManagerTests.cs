using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;
using Xunit;
using IKeepAlive = PRIRORA.NetworkUtils.Platform.IKeepAlive;

namespace PRIRORA.Tests.NetworkServiceManager
{
    [ServiceContract]
    public interface IEchoService : IKeepAlive
    {
        [OperationContract]
        string Echo(string text);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class EchoService : KeepAliveService, IEchoService
    {
        public string Echo(string text) => "echo " + text;
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class SessionEchoService : KeepAliveService, IEchoService
    {
        private int m_calls;

        public string Echo(string text) => $"{text} {++m_calls}";
    }

    [ServiceContract(CallbackContract = typeof(IKeepAlive))]
    public interface ISubscriptionService : IKeepAlive
    {
        [OperationContract]
        void Subscribe(string name);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class SubscriptionService : KeepAliveService, ISubscriptionService
    {
        public OperationContextManagerWithKeepAlive<string, IKeepAlive> Subscribers { get; } = new OperationContextManagerWithKeepAlive<string, IKeepAlive>();

        public void Subscribe(string name) => Subscribers.StoreCurrentOperationContext(name);
    }

    [CallbackBehavior(UseSynchronizationContext = false)]
    public class KeepAliveCallback : KeepAliveService
    {
    }

    /// <summary>
    /// The main adapter of this machine as the tests set it: the loopback address, changed at will.
    /// </summary>
    public class LoopbackHostProvider : IHostNetworkInfoProvider
    {
        private EventHandler<IpAddressChangeEventArgs> m_changed;

        public string IpAddress { get; private set; } = "127.0.0.1";

        public string RegisterForIpAddressChanges(EventHandler<IpAddressChangeEventArgs> args)
        {
            m_changed += args;
            return IpAddress;
        }

        public void ChangeIpAddress(string ipAddress)
        {
            var old = IpAddress;
            IpAddress = ipAddress;
            m_changed?.Invoke(this, new IpAddressChangeEventArgs(old, ipAddress));
        }

        public static LoopbackHostProvider Install()
        {
            var provider = new LoopbackHostProvider();
            Singleton<HostNetworkInfo>.Instance.InitialiseFromHostProvider(provider);
            return provider;
        }
    }

    [Collection("HostNetwork")]
    public class ManagedServiceTests
    {
        [Fact]
        public void ASingletonServiceIsOfferedOverTcpOnTheHostsAddressUntilClosed()
        {
            LoopbackHostProvider.Install();
            var service = new SingletonManagedService<IEchoService>(new EchoService(), new[] { Uri.UriSchemeNetTcp });
            service.OpenService();
            try
            {
                Assert.True(service.ServiceAvailable);
                Assert.Contains(service, NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList());
                var address = new Uri(Assert.Single(service.BaseAddresses));
                Assert.Equal("127.0.0.1", address.Host);

                Assert.Equal("echo hello", Call(address, client => client.Echo("hello")));
            }
            finally
            {
                service.CloseService();
            }

            Assert.False(service.ServiceAvailable);
        }

        [Fact]
        public void APerSessionServiceGivesEachClientItsOwnInstance()
        {
            var service = new PerSessionManagedService(typeof(SessionEchoService), typeof(IEchoService), new Binding[] { DefaultBindings.MakeDefaultTcpBinding() });
            service.OpenService();
            try
            {
                var address = new Uri(service.BaseAddresses.Single());
                Assert.Equal("a 2", Call(address, client => { client.Echo("a"); return client.Echo("a"); }));
                Assert.Equal("b 1", Call(address, client => client.Echo("b")));
            }
            finally
            {
                service.CloseService();
            }
        }

        [Fact]
        public void TcpServicesMoveToTheNewAddressWhenTheHostsAddressChanges()
        {
            var provider = LoopbackHostProvider.Install();
            var manager = NetworkServiceManagerLib.NetworkServiceManager.Instance;
            var service = new SingletonManagedService<IEchoService>(new EchoService(), new[] { Uri.UriSchemeNetTcp });
            service.OpenService();
            try
            {
                provider.ChangeIpAddress("127.0.0.2");

                var address = new Uri(service.BaseAddresses.Single());
                Assert.Equal("127.0.0.2", address.Host);
                Assert.True(service.ServiceAvailable);
                Assert.Equal("echo moved", Call(address, client => client.Echo("moved")));
            }
            finally
            {
                provider.ChangeIpAddress("127.0.0.1");
                service.CloseService();
            }
        }

        [Fact]
        public void AServiceThatCannotListenStaysUnavailableUntilRestarted()
        {
            var blocker = new TcpListener(IPAddress.Any, 0);
            blocker.Start();
            int port = ((IPEndPoint)blocker.LocalEndpoint).Port;
            var component = NetworkServiceManagerLib.NetworkServiceManager.Instance.NetworkComponentName;
            var fixedPorts = Singleton<FixedServicesManager>.Instance;
            var service = new SingletonManagedService<IEchoService>(new EchoService(), new[] { Uri.UriSchemeNetTcp });
            using (new FixedPortsFileKept())
            {
                try
                {
                    fixedPorts.SetFixedPort(component, service.ServiceTypeName, port);
                    service.OpenService();
                    Assert.True(service.ServiceOpen);
                    Assert.False(service.ServiceAvailable);

                    blocker.Stop();
                    service.RestartService();
                    Assert.True(service.ServiceAvailable);
                    Assert.Equal(port, new Uri(service.BaseAddresses.Single()).Port);
                }
                finally
                {
                    blocker.Stop();
                    fixedPorts.SetFixedPort(component, service.ServiceTypeName, 0);
                    service.CloseService();
                }
            }
        }

        [Fact]
        public void AClosedServiceIsNotReopenedByARestart()
        {
            var service = new SingletonManagedService<IEchoService>(new EchoService(), new[] { Uri.UriSchemeNetTcp });

            service.RestartService();

            Assert.False(service.ServiceAvailable);
            Assert.Empty(service.BaseAddresses);
        }

        [Fact]
        public void AServiceNeedsABindingForEachScheme()
        {
            Assert.Throws<ArgumentException>(() => new SingletonManagedService<IEchoService>(new EchoService(), new[] { "gopher" }));
        }

        internal static TResult Call<TResult>(Uri address, Func<IEchoService, TResult> call)
        {
            var factory = new ChannelFactory<IEchoService>(DefaultBindings.MakeDefaultTcpBinding(), new EndpointAddress(address));
            try
            {
                return call(factory.CreateChannel());
            }
            finally
            {
                factory.Abort();
            }
        }
    }

    [Collection("HostNetwork")]
    public class FixedServicesManagerTests
    {
        [Fact]
        public void APinnedPortIsKeptInTheFileAndAnnounced()
        {
            using (new FixedPortsFileKept())
            {
                FixedServicesManager.PortNumbersChangedEventArgs announced = null;
                EventHandler<FixedServicesManager.PortNumbersChangedEventArgs> onChanged = (sender, e) => announced = e;
                var fixedPorts = Singleton<FixedServicesManager>.Instance;
                fixedPorts.PortNumbersChanged += onChanged;
                try
                {
                    fixedPorts.SetFixedPort("TestComponent", "Test.IService", 12345);

                    Assert.Equal(12345, fixedPorts.GetFixedPort("TestComponent", "Test.IService"));
                    Assert.Equal("Test.IService", announced.ServiceName);
                    Assert.Contains("12345", File.ReadAllText(FixedPortsFileKept.Path));

                    fixedPorts.SetFixedPort("TestComponent", "Test.IService", 0);
                    Assert.Equal(0, fixedPorts.GetFixedPort("TestComponent", "Test.IService"));
                }
                finally
                {
                    fixedPorts.PortNumbersChanged -= onChanged;
                }
            }
        }
    }

    [Collection("HostNetwork")]
    public class OperationContextManagerTests
    {
        [Fact]
        public void ASubscribersCallbackGetsKeepAlivesAndIsDroppedWhenItGoes()
        {
            var service = new SubscriptionService();
            var managedService = new SingletonManagedService<ISubscriptionService>(service, new[] { Uri.UriSchemeNetTcp });
            managedService.OpenService();
            try
            {
                var removed = new ManualResetEventSlim();
                service.Subscribers.OperationContextRemoved += (sender, e) => { if (e.Key == "panel") removed.Set(); };
                var callback = new KeepAliveCallback();
                var keptAlive = new ManualResetEventSlim();
                callback.KeepAliveReceived += (sender, e) => keptAlive.Set();

                var factory = new DuplexChannelFactory<ISubscriptionService>(new InstanceContext(callback), DefaultBindings.MakeDefaultTcpBinding(),
                                                                             new EndpointAddress(managedService.BaseAddresses.Single()));
                var client = factory.CreateChannel();
                client.Subscribe("panel");

                Assert.NotNull(service.Subscribers.GetCallbackChannel("panel"));
                Assert.True(keptAlive.Wait(TimeSpan.FromSeconds(20)));

                // The subscriber goes away (under Mono a duplex client cannot close cleanly).
                factory.Abort();
                Assert.True(removed.Wait(TimeSpan.FromSeconds(10)));
                Assert.Null(service.Subscribers.GetCallbackChannel("panel"));
            }
            finally
            {
                managedService.CloseService();
            }
        }
    }

    /// <summary>
    /// Puts the fixed ports file back as it was before the test.
    /// </summary>
    internal sealed class FixedPortsFileKept : IDisposable
    {
        private readonly string m_saved;

        public FixedPortsFileKept()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            Directory.CreateDirectory(SystemFilePaths.ConfigFileDir);
            m_saved = File.Exists(Path) ? File.ReadAllText(Path) : null;
        }

        public static string Path => SystemFilePaths.ConfigFileDir + @"\FixedPorts.xml";

        public void Dispose()
        {
            if (m_saved == null)
            {
                File.Delete(Path);
            }
            else
            {
                File.WriteAllText(Path, m_saved);
            }
        }
    }
}
