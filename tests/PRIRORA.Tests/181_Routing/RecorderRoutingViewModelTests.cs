using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.RecorderRouting;
using PRIRORA.Tests.NetworkDatabase;
using PRIRORA.Tests.RemotingFramework;
using Xunit;

namespace PRIRORA.Tests.RoutingViewModels
{
    /// <summary>
    /// A recorder routing service as the audio server offers it: four channels a block, block 3
    /// owned by "Stage"; it records the calls it is given.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class TestRecorderRoutingService : ServiceWithCallback<IRecorderRoutingServiceCallback>, IRecorderRoutingService
    {
        private static readonly TraceSource Log = new TraceSource("TestRecorderRoutingService", SourceLevels.Warning);

        public static readonly BlockingCollection<string> Calls = new BlockingCollection<string>();

        public TestRecorderRoutingService() : base("TestRecorderRoutingService", Log)
        {
        }

        public int GetCurrentServiceVersion() => 3;

        public void GetInitialState()
        {
            MakeAnnouncement(callback => callback.HandleChannelCountPerBlockChanged(4));
            MakeAnnouncement(callback => callback.HandleChannelBlockOwnerNameChanged(3, "Stage"));
        }

        public void SetChannelBlockId(int[] channelBlockIds) => Calls.Add("blocks " + string.Join(",", channelBlockIds));
        public void SetSelectedRecorder(AssignerRegularity recorderRegularity, int recorderRegular, int recorderIndex) => Calls.Add($"recorder {recorderRegularity} {recorderRegular} {recorderIndex}");
        public void MakeRecorderRoutes() => Calls.Add("make");
        public void ClearDestinations() => Calls.Add("clear destinations");
        public void ClearAll() => Calls.Add("clear all");
    }

    /// <summary>
    /// The recorder routing presenter connected through the remoting framework to the recorder
    /// routing service (offered here as the audio server's over net.tcp on this machine). The tests
    /// share one presenter: each duplex connection holds threads for as long as the process runs.
    /// </summary>
    [Collection("Remote services")]
    public class RecorderRoutingViewModelTests : IClassFixture<RecorderRoutingViewModelTests.ServiceClosedAtTheEnd>
    {
        public sealed class ServiceClosedAtTheEnd : IDisposable
        {
            public void Dispose()
            {
                var contract = typeof(IRecorderRoutingService).ToString();
                AudioServerPeerInformation.Withdraw(contract);
                foreach (var service in NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Where(service => service.ServiceTypeName == contract))
                {
                    service.CloseService();
                }
            }
        }

        public RecorderRoutingViewModelTests(ServiceClosedAtTheEnd service)
        {
        }

        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(40);

        private static readonly Lazy<RecorderRoutingViewModel> s_presenter = new Lazy<RecorderRoutingViewModel>(() =>
        {
            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            IDescribesService descriptor = new ServiceDescriptor<TestRecorderRoutingService, IRecorderRoutingService>();
            descriptor.BuildAndOpenManagedService();
            AudioServerPeerInformation.Offer(RemoteServiceTests.OpenedTcpService<IRecorderRoutingService>());
            return new RecorderRoutingViewModel(new RecorderRoutingViewModel.RecorderRoutingServiceCallback(), new ServiceClientContextProvider("RecorderRoutingViewModelTests"));
        });

        [Fact]
        public void OnceSubscribedThePresenterShowsTheServicesChannelCountAndBlockOwners()
        {
            var presenter = s_presenter.Value;

            Assert.True(DiscoverableNetworkDatabase.WaitFor(() => presenter.ChannelCountPerBlock == 4 && presenter.ChannelBlockOwnershipNames[2] == "Stage", Timeout));
            Assert.Equal(new[] { "", "", "Stage", "", "", "", "", "" }, presenter.ChannelBlockOwnershipNames);
            Assert.Equal(3, presenter.GetCurrentServiceVersion());
        }

        [Fact]
        public void ThePresenterHandsTheRecorderAndChannelBlocksToTheServiceAndMakesTheRoutes()
        {
            var presenter = s_presenter.Value;
            Assert.True(DiscoverableNetworkDatabase.WaitFor(() => presenter.Callback.IsSubscribed, Timeout));
            while (TestRecorderRoutingService.Calls.TryTake(out _))
            {
            }

            presenter.SetSelectedRecorder(AssignerRegularity.PerConsole, 1, 2);
            presenter.SetChannelBlockIds(new[] { 1, 3 });
            presenter.MakeRecorderRoutes();

            Assert.Equal(new[] { "recorder PerConsole 1 2", "blocks 1,3", "make" }, TestRecorderRoutingService.Calls.ToArray());
        }
    }
}
