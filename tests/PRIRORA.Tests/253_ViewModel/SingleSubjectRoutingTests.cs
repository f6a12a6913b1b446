using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.ResultPicking;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Tests.NetworkDatabase;
using PRIRORA.Tests.RemotingFramework;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib.Composition;
using PRIRORA.ViewModel.Routing;
using Xunit;

namespace PRIRORA.Tests.ViewModel.Routing
{
    /// <summary>
    /// The routing panel of one channel (an event's GPI or MIDI routing): set to an input channel,
    /// it queries the routing query service (composed with MEF with a registrar of the test rack's
    /// channels, run on the routing engine's router and offered as the audio server's over net.tcp
    /// on this machine) for the outputs the channel can be routed to, and its picker picks the
    /// selected one. The network is a grouped host "ChannelRack" with one input and two outputs,
    /// the input routed to the first.
    /// </summary>
    [Collection("Remote services")]
    public class SingleSubjectRoutingTests
    {
        private static Io s_inputs;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>The audio server's display number map function of one regularity.</summary>
        private sealed class MapFunction : AssignerFunction
        {
            public MapFunction(AssignerRegularity regularity, System.Collections.Generic.List<int> map)
                : base(new NetworkFunctionId(regularity + "PathDisplayNumMap", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer),
                       DisplayAs.DisplayAsPathDisplayNumMap, new PathDisplayNumMapValueEventArgs(map))
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        public sealed class RackChannels : IRegistersSubjectToDomainConverters
        {
            public void RegisterSourceConverters(ConverterRegistry<AssignerRegularity> registry)
            {
                registry.Register(new[] { AssignerRegularity.PerChan }, subject => s_inputs.SubDomains.ElementAtOrDefault(subject.DisplayNumber - 1));
            }

            public void RegisterDestConverters(ConverterRegistry<AssignerRegularity> registry)
            {
            }
        }

        private static bool Changed(BlockingCollection<string> changes, string name, TimeSpan wait)
        {
            var until = DateTime.UtcNow + wait;
            while (changes.TryTake(out var change, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (change == name)
                {
                    return true;
                }
            }
            return false;
        }

        [Fact]
        public void AnInputChannelIsQueriedForTheOutputsItCanBeRoutedToAndTheSelectedOneIsPicked()
        {
            var router = RoutingFixture.Router;
            var rack = new Host(new HostID(0x2531), "ChannelRack");
            var local = new SubHost(rack, 1, "Local");
            var slot = new Slot(local, 1, "1");
            s_inputs = new Io(slot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1);
            var outputs = new Io(slot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1);
            var input = new Component(s_inputs, 1, "In", Signals.Audio, 1);
            var routed = new Component(outputs, 1, "Main", Signals.Audio, 1);
            var free = new Component(outputs, 2, "Aux", Signals.Audio, 1);
            foreach (var domain in new Domain[] { rack, local, slot, s_inputs, outputs, input, routed, free })
            {
                domain.Layers = Layers.Application;
            }
            NetManager.Instance.Domains.Register(rack);
            NetManager.Instance.Domains.AssignToGroup(rack.Address, new GroupingID("Channel"));
            router.RouteStreamer.RegisterStreamingNode(RoutingFixture.Nodes.BuildNode(rack));
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(input, routed));

            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            var container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(RoutingQueryService).Assembly), new TypeCatalog(typeof(RackChannels))));
            container.ComposeExportedValue(NetManager.Instance.Domains);
            container.GetExportedValues<IServerBootstrapComponent>().ToArray();
            container.GetExportedValues<IDescribesService>().Single(descriptor => descriptor.ServiceContractType == typeof(IRoutingQueryService)).BuildAndOpenManagedService();
            AudioServerPeerInformation.Offer(RemoteServiceTests.OpenedTcpService<IRoutingQueryService>());

            // A path number map viewer of this test's own, its maps (channel regular r shown as r + 1) on an assigner of their own; both put back after.
            var theViewer = typeof(PathNumMapViewer).GetField("s_theViewer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var theAssigner = typeof(Assigner).GetField("_theAssigner", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object oldViewer = theViewer.GetValue(null);
            object oldAssigner = theAssigner.GetValue(null);
            theViewer.SetValue(null, null);
            try
            {
                lock (typeof(Assigner))
                {
                    theAssigner.SetValue(null, null);
                    new TestAssigner();
                    new MapFunction(AssignerRegularity.PerChan, Enumerable.Range(1, 4).ToList());
                    new PathNumMapViewer();
                    theAssigner.SetValue(null, oldAssigner);
                }
                var routing = new SingleSubjectRoutingViewModel(new ServiceClientContextProvider("SingleSubjectRoutingTests"), GroupingMode.Physical);
                var changes = new BlockingCollection<string>();
                routing.QueryResults.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
                routing.Load();
                routing.SubjectRoutingPoint = new IoRoutingPoint { RoutingPoint = RoutingPoint.Source, IoStyle = IoStyle.Source };
                routing.SetRoutingProperties(AssignerRegularity.PerChan, 0, 0);

                var subject = Assert.IsType<RoutingSubject>(Assert.Single(routing.Subjects));
                Assert.Equal(AssignerRegularity.PerChan, subject.Regularity);
                Assert.True(routing.Enabled);

                // Until the panel's query is connected, the channel is queried again.
                Assert.True(DiscoverableNetworkDatabase.WaitFor(() =>
                {
                    routing.ReRunQueries();
                    return Changed(changes, "Results", TimeSpan.FromSeconds(5)) && routing.QueryResults.Results.Any();
                }, TimeSpan.FromSeconds(40)));

                var nodes = routing.QueryResults.Results.SelectMany(Flatten).ToArray();
                var main = nodes.Single(node => node.MostNestedWrappedQueryResult.AddressString == routed.Address.ToString());
                var aux = nodes.Single(node => node.MostNestedWrappedQueryResult.AddressString == free.Address.ToString());
                Assert.True(main.MostNestedWrappedQueryResult.SubjectIsRouted);
                Assert.False(aux.MostNestedWrappedQueryResult.SubjectIsRouted);

                aux.IsSelected = true;
                var picked = routing.GetQueryResultsPicker().PickResults(new PickResultsOptions { Routable = true }).ToArray();
                Assert.Equal(free.Address.ToString(), Assert.Single(picked).AddressString);
            }
            finally
            {
                theViewer.SetValue(null, oldViewer);
                lock (typeof(Assigner))
                    theAssigner.SetValue(null, oldAssigner);
                var contract = typeof(IRoutingQueryService).ToString();
                AudioServerPeerInformation.Withdraw(contract);
                foreach (var service in NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Where(service => service.ServiceTypeName == contract))
                {
                    service.CloseService();
                }
            }
        }

        private static System.Collections.Generic.IEnumerable<RoutingQueryResultViewModel> Flatten(RoutingQueryResultViewModel node)
        {
            return new[] { node }.Concat(node.SelectMany(Flatten));
        }
    }
}
