using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Tests.NetworkDatabase;
using PRIRORA.Tests.NetworkServiceManager;
using Xunit;
using IKeepAlive = PRIRORA.NetworkUtils.Platform.IKeepAlive;

namespace PRIRORA.Tests.RemotingFramework
{
    [ServiceContract(CallbackContract = typeof(IBellCallback))]
    public interface IBellService : ISubscribesServiceCallbacks, IKeepAlive
    {
        [OperationContract]
        bool Ring(string text);
    }

    /// <summary>
    /// One-way: under Mono a duplex net.tcp session mixes up the reply to a two-way callback with
    /// the client's next request.
    /// </summary>
    public interface IBellCallback
    {
        [OperationContract(IsOneWay = true)]
        void Rang(string text);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class BellService : ServiceWithCallback<IBellCallback>, IBellService
    {
        public static readonly TraceSource Log = new TraceSource("BellService", SourceLevels.Warning);

        public BellService() : base("BellService", Log)
        {
        }

        public bool Ring(string text) => MakeAnnouncement(callback => callback.Rang(text));
    }

    [CallbackBehavior(UseSynchronizationContext = false, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class BellCallback : ServiceCallback<IBellService>, IBellCallback
    {
        public readonly BlockingCollection<string> Heard = new BlockingCollection<string>();

        public void Rang(string text) => Heard.Add(text);
    }

    [ServiceContract]
    public interface ICounterService : IKeepAlive
    {
        [OperationContract]
        int Next();
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public sealed class SessionCounterService : KeepAliveService, ICounterService
    {
        private int m_count;

        public int Next() => ++m_count;
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public sealed class PerCallCounterService : KeepAliveService, ICounterService
    {
        public int Next() => 1;
    }

    public sealed class UndescribedCounterService : KeepAliveService, ICounterService
    {
        public int Next() => 1;
    }

    /// <summary>
    /// The information service of a peer that offers the audio server component on this machine,
    /// so that the network database finds the services of the tests for that component.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class AudioServerPeerInformation : KeepAliveService, IInformationService
    {
        private static readonly Lazy<AudioServerPeerInformation> s_peer = new Lazy<AudioServerPeerInformation>(Start);

        public readonly List<ServiceInformation> Services = new List<ServiceInformation>();

        private Uri m_endpoint;

        /// <summary>
        /// Offers the services as the audio server's: the one peer of the process lists them, and
        /// the network database learns them on its next look at the peer.
        /// </summary>
        public static void Offer(params ManagedService[] services)
        {
            var peer = s_peer.Value;
            lock (peer.Services)
            {
                peer.Services.AddRange(services.Select(service => new ServiceInformation { ServiceTypeName = service.ServiceTypeName, BaseAddresses = service.BaseAddresses }));
            }

            var database = NetworkDatabaseLib.NetworkDatabase.Instance;
            Assert.True(DiscoverableNetworkDatabase.Learns(() => services.All(service => database.GetAllServicesOfTypeForComponent(service.ServiceTypeName, peer.ComponentType()).Any()), peer.m_endpoint));
        }

        /// <summary>
        /// Stops offering the services of the types named.
        /// </summary>
        public static void Withdraw(params string[] serviceTypeNames)
        {
            var peer = s_peer.Value;
            lock (peer.Services)
            {
                peer.Services.RemoveAll(service => serviceTypeNames.Contains(service.ServiceTypeName));
            }
        }

        private static AudioServerPeerInformation Start()
        {
            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            var peer = new AudioServerPeerInformation();
            var peerHost = new SingletonManagedService<IInformationService>(peer, new Binding[] { DefaultBindings.MakeDefaultTcpBinding() }, null);
            peerHost.OpenService();
            peer.Services.Add(new ServiceInformation { ServiceTypeName = typeof(IInformationService).ToString(), BaseAddresses = peerHost.BaseAddresses });

            peer.m_endpoint = new Uri(peerHost.BaseAddresses.Single());
            var database = NetworkDatabaseLib.NetworkDatabase.Instance;
            Assert.True(DiscoverableNetworkDatabase.Learns(() => database.DoWeKnowAboutMachineAndComponent("127.0.0.1", peer.ComponentType()), peer.m_endpoint));
            return peer;
        }

        public int InformationVersion() => 1;
        public string MachineName() => Environment.MachineName;
        public string IpAddress() => "127.0.0.1";
        public string ComponentType() => NetworkConnectionManagerLib.ConnectionUtilities.MyAudioServerType().ToString();
        public List<ServiceInformation> AvailableServices()
        {
            lock (Services)
            {
                return Services.ToList();
            }
        }
        public string UserName() => "";
        public string NetworkGroup() => "";
        public int NetworkIndex() => 1;
        public bool PartOfMainControlSurface() => false;
        public string SoftwareVersion() => "";
        public string MachineRank() => NetworkDatabaseLib.MachineRank.Unknown.ToString();
        public bool KnowsAboutThisMachineAndComponent(string machineIp, string componentType) => true;
        public bool LearnAboutUs(string iInformationUri, string reason) => true;
    }

    /// <summary>
    /// Counts the clients a service reports as lost while announcing.
    /// </summary>
    public sealed class LostClientsListener : TraceListener
    {
        public int Count;

        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
            if (message.Contains("lient of"))
            {
                Interlocked.Increment(ref Count);
            }
        }
    }

    [Collection("Remote services")]
    public class RemoteServiceTests
    {
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(40);

        private static readonly Lazy<ManagedService> s_bellService = new Lazy<ManagedService>(OfferBellServiceAsAudioServer);

        [Fact]
        public void AClientConnectedThroughTheFrameworkHearsTheAnnouncementsOfADescribedService()
        {
            Assert.True(s_bellService.Value.ServiceAvailable);
            var callback = new BellCallback();

            var accessor = ServiceConnector.ConfigureConnectionToRemoteService<IBellService, IBellCallback, BellCallback>(callback);

            Assert.True(DiscoverableNetworkDatabase.WaitFor(() => callback.IsSubscribed, Timeout));
            Assert.True(accessor.AccessService(service => service.Ring("hello")));
            Assert.True(callback.Heard.TryTake(out var heard, Timeout));
            Assert.Equal("hello", heard);
        }

        [Fact]
        public void ASubscriberWhoseClientHasGoneIsDroppedWhileTheOthersStillHear()
        {
            var bell = s_bellService.Value;
            var lostClients = new LostClientsListener();
            BellService.Log.Listeners.Add(lostClients);
            try
            {
                var gone = new DuplexChannelFactory<IBellService>(new InstanceContext(new BellCallback()), ServiceBindingsBuilder.BuildClientTcpBinding(),
                                                                  new EndpointAddress(bell.BaseAddresses.Single()));
                gone.CreateChannel().SubscribeCallback();
                gone.Abort();
                var good = new BellCallback();
                var accessor = ServiceConnector.ConfigureConnectionToRemoteService<IBellService, IBellCallback, BellCallback>(good);
                Assert.True(DiscoverableNetworkDatabase.WaitFor(() => good.IsSubscribed, Timeout));

                accessor.AccessService(service => service.Ring("first"));
                Assert.True(good.Heard.TryTake(out _, Timeout));
                accessor.AccessService(service => service.Ring("second"));
                Assert.True(good.Heard.TryTake(out var heard, Timeout));

                Assert.Equal("second", heard);
                Assert.Equal(1, lostClients.Count);
            }
            finally
            {
                BellService.Log.Listeners.Remove(lostClients);
            }
        }

        [Fact]
        public void AClientThatUnsubscribesHearsNoMoreAnnouncements()
        {
            var address = new EndpointAddress(s_bellService.Value.BaseAddresses.Single());
            var left = new BellCallback();
            var stayed = new BellCallback();
            var leftFactory = new DuplexChannelFactory<IBellService>(new InstanceContext(left), ServiceBindingsBuilder.BuildClientTcpBinding(), address);
            var stayedFactory = new DuplexChannelFactory<IBellService>(new InstanceContext(stayed), ServiceBindingsBuilder.BuildClientTcpBinding(), address);
            try
            {
                var leaving = leftFactory.CreateChannel();
                var staying = stayedFactory.CreateChannel();
                leaving.SubscribeCallback();
                staying.SubscribeCallback();
                leaving.UnsubscribeCallback();

                Assert.True(staying.Ring("after"));
                Assert.True(stayed.Heard.TryTake(out var heard, Timeout));
                Assert.Equal("after", heard);
                Assert.False(left.Heard.TryTake(out _, TimeSpan.FromSeconds(2)));
                staying.UnsubscribeCallback();
            }
            finally
            {
                leftFactory.Abort();
                stayedFactory.Abort();
            }
        }

        [Fact]
        public void APerSessionDescriptorGivesEachClientItsOwnServiceInstance()
        {
            LoopbackHostProvider.Install();
            IDescribesService descriptor = new ServiceDescriptor<SessionCounterService, ICounterService>();

            descriptor.BuildAndOpenManagedService();

            var service = OpenedTcpService<ICounterService>();
            try
            {
                var address = new EndpointAddress(service.BaseAddresses.Single());
                Assert.Equal(2, Call(address, counter => { counter.Next(); return counter.Next(); }));
                Assert.Equal(1, Call(address, counter => counter.Next()));
            }
            finally
            {
                CloseAll<ICounterService>();
            }
        }

        [Fact]
        public void OnlySingletonAndPerSessionServicesWithABehaviourCanBeOpened()
        {
            IDescribesService perCall = new ServiceDescriptor<PerCallCounterService, ICounterService>();
            IDescribesService undescribed = new ServiceDescriptor<UndescribedCounterService, ICounterService>();

            Assert.Throws<NotSupportedException>(() => perCall.BuildAndOpenManagedService());
            Assert.Throws<ArgumentException>(() => undescribed.BuildAndOpenManagedService());
        }

        private static ManagedService OfferBellServiceAsAudioServer()
        {
            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            IDescribesService descriptor = new ServiceDescriptor<BellService, IBellService>();
            descriptor.BuildAndOpenManagedService();
            var bell = OpenedTcpService<IBellService>();
            AudioServerPeerInformation.Offer(bell);
            return bell;
        }

        internal static ManagedService OpenedTcpService<TContract>()
        {
            return NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList()
                .Single(service => service.ServiceTypeName == typeof(TContract).ToString() && service.ProvidesTcpIpEndpoint() && service.ServiceOpen);
        }

        private static void CloseAll<TContract>()
        {
            foreach (var service in NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Where(service => service.ServiceTypeName == typeof(TContract).ToString()))
            {
                service.CloseService();
            }
        }

        private static int Call(EndpointAddress address, Func<ICounterService, int> call)
        {
            var factory = new ChannelFactory<ICounterService>(ServiceBindingsBuilder.BuildClientTcpBinding(), address);
            try
            {
                var channel = factory.CreateChannel();
                var result = call(channel);
                ((IClientChannel)channel).Close();
                return result;
            }
            finally
            {
                factory.Abort();
            }
        }
    }
}
