using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.ViewModels;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Tests.NetworkDatabase;
using PRIRORA.Tests.RemotingFramework;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib.Composition;
using Xunit;

namespace PRIRORA.Tests.RoutingViewModels
{
    /// <summary>
    /// The routable domains query as a routing screen uses it: the view model connects through the
    /// remoting framework to the routing query service (composed with MEF as the routing server does,
    /// run on the routing engine's router and offered here as the audio server's over net.tcp on this
    /// machine), starts a session on an input and holds the outputs it can be routed with as result
    /// trees. The network is a grouped host "RoutableRack" with one input and three outputs on the
    /// application layer, the input routed to the first output. The tests share one view model: each
    /// duplex connection holds threads for as long as the process runs.
    /// </summary>
    [Collection("Remote services")]
    public class RoutableDomainsQueryTests : IClassFixture<RoutableDomainsQueryTests.ServiceClosedAtTheEnd>
    {
        /// <summary>
        /// Ends the session and closes the service once the tests are done, before later tests
        /// move this machine's address.
        /// </summary>
        public sealed class ServiceClosedAtTheEnd : IDisposable
        {
            public void Dispose()
            {
                if (!s_context.IsValueCreated)
                {
                    return;
                }

                s_context.Value.Query.Stop();
                var contract = typeof(IRoutingQueryService).ToString();
                AudioServerPeerInformation.Withdraw(contract);
                foreach (var service in NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Where(service => service.ServiceTypeName == contract))
                {
                    service.CloseService();
                }
            }
        }

        public RoutableDomainsQueryTests(ServiceClosedAtTheEnd service)
        {
        }

        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(40);

        private sealed class RecordingRefresher : RoutableQueryRefresher
        {
            public readonly BlockingCollection<Tuple<SubjectAndQueryResults[], bool>> Refreshes = new BlockingCollection<Tuple<SubjectAndQueryResults[], bool>>();

            public override void HandleRefresh(SubjectAndQueryResults[] subjectAndQueryResults, List<List<RoutingQueryResultViewModel>> unfilteredResults, List<List<RoutingQueryResultViewModel>> filteredResults)
            {
                Refreshes.Add(Tuple.Create(subjectAndQueryResults, ValidateArguments(subjectAndQueryResults, unfilteredResults, filteredResults)));
            }
        }

        private sealed class Context
        {
            public Component Input, Routed, Free, Spare;
            public readonly RecordingRefresher Refresher = new RecordingRefresher();
            public readonly AllRoutableDomainsQueryViewModel Query;
            public readonly BlockingCollection<string> Changes = new BlockingCollection<string>();

            public Context()
            {
                var router = RoutingFixture.Router;
                var rack = new Host(new HostID(0x1812), "RoutableRack");
                var local = new SubHost(rack, 1, "Local");
                var slot = new Slot(local, 1, "1");
                var inputs = new Io(slot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1);
                var outputs = new Io(slot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1);
                Input = new Component(inputs, 1, "In", Signals.Audio, 1);
                Routed = new Component(outputs, 1, "Main", Signals.Audio, 1);
                Free = new Component(outputs, 2, "Aux", Signals.Audio, 1);
                Spare = new Component(outputs, 3, "Spare", Signals.Audio, 1);
                foreach (var domain in new Domain[] { rack, local, slot, inputs, outputs, Input, Routed, Free, Spare })
                {
                    domain.Layers = Layers.Application;
                }
                NetManager.Instance.Domains.Register(rack);
                NetManager.Instance.Domains.AssignToGroup(rack.Address, new GroupingID("Routable"));
                router.RouteStreamer.RegisterStreamingNode(RoutingFixture.Nodes.BuildNode(rack));
                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(Input, Routed));

                Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
                var container = new CompositionContainer(new AssemblyCatalog(typeof(RoutingQueryService).Assembly));
                container.ComposeExportedValue(NetManager.Instance.Domains);
                container.GetExportedValues<IServerBootstrapComponent>().ToArray();
                container.GetExportedValues<IDescribesService>().Single(descriptor => descriptor.ServiceContractType == typeof(IRoutingQueryService)).BuildAndOpenManagedService();
                AudioServerPeerInformation.Offer(RemoteServiceTests.OpenedTcpService<IRoutingQueryService>());

                Query = new AllRoutableDomainsQueryViewModel(Refresher, new ServiceClientContextProvider("RoutableDomainsQueryTests"));
                Query.PropertyChanged += (sender, e) => Changes.Add(e.PropertyName);
                Query.Load();
            }

            /// <summary>
            /// Starts a session on the input and waits for its results; until the callback is
            /// subscribed the service has no one to answer, so the session is started again.
            /// </summary>
            public void RunOnInput()
            {
                while (Changes.TryTake(out _))
                {
                }
                var subjects = new SubjectCollection(new Subject[] { new AddressedSubject(Input.Address.ToString()) }, IoStyle.Source, SubjectStyle.Selection);
                Assert.True(DiscoverableNetworkDatabase.WaitFor(() => Query.Run(subjects) && Answered(TimeSpan.FromSeconds(5)), Timeout));
            }

            private bool Answered(TimeSpan wait)
            {
                var until = DateTime.UtcNow + wait;
                while (Changes.TryTake(out var change, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
                {
                    if (change == "FilteredResults")
                    {
                        return true;
                    }
                }
                return false;
            }

            public RoutingQueryResultViewModel Find(IEnumerable<RoutingQueryResultViewModel> results, Component component)
            {
                return results.SingleOrDefault(result => result.MostNestedWrappedQueryResult.AddressString == component.Address.ToString());
            }
        }

        private static readonly Lazy<Context> s_context = new Lazy<Context>(() => new Context());

        private static IEnumerable<RoutingQueryResult> Flatten(IEnumerable<RoutingQueryResult> results)
        {
            return results.SelectMany(result => new[] { result }.Concat(Flatten(result.Nested ?? new List<RoutingQueryResult>())));
        }

        [Fact]
        public void ASessionOnAnInputHoldsTheOutputsItCanBeRoutedToAsResultTrees()
        {
            var context = s_context.Value;
            context.RunOnInput();

            var query = context.Query;
            Assert.Single(query.FilteredResults);
            var results = query.TraverseFilteredResults().ToArray();
            var main = context.Find(results, context.Routed);
            var aux = context.Find(results, context.Free);
            Assert.True(main.MostNestedWrappedQueryResult.SubjectIsRouted);
            Assert.True(aux.MostNestedWrappedQueryResult.SubjectIsRoutable && !aux.MostNestedWrappedQueryResult.SubjectIsRouted);
            Assert.Null(context.Find(results, context.Input));
            Assert.Equal(query.TraverseUnfilteredResults().Count(), results.Length);

            // The flat set holds every result the service sent, the outputs among them.
            var all = query.AllRoutableDomains.ToArray();
            Assert.Contains(Flatten(all), result => result.AddressString == context.Free.Address.ToString());
        }

        [Fact]
        public void ARouteMadeDuringTheSessionHandsTheRefreshedResultsToTheRefresherWithTheResultLists()
        {
            var context = s_context.Value;
            context.RunOnInput();
            while (context.Refresher.Refreshes.TryTake(out _))
            {
            }

            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(context.Input, context.Spare));

            Assert.True(context.Refresher.Refreshes.TryTake(out var refresh, Timeout));
            Assert.True(refresh.Item2);
            Assert.Contains(refresh.Item1.SelectMany(result => result.QueryResults), result => result.AddressString == context.Spare.Address.ToString() && result.SubjectIsRouted);
        }
    }

    public class RoutingQueryResultViewModelTests
    {
        private static RoutingQueryResult Node(string address, bool collapsible = false, bool hidden = false, params RoutingQueryResult[] nested)
        {
            return new RoutingQueryResult { AddressString = address, DisplayName = address, IsCollapsible = collapsible, IsHidden = hidden, Nested = nested.ToList() };
        }

        [Fact]
        public void AChainOfCollapsibleOnlyChildrenIsOneNodeWhoseChildrenAreThoseOfTheMostNested()
        {
            var mono = Node("1.1.1.1.1");
            var stereo = Node("1.1.1.1.2");
            var io = Node("1.1.1.1", true, false, mono, stereo);
            var slot = Node("1.1.1", false, false, io);
            var host = Node("1", false, false, slot);

            var node = new RoutingQueryResultViewModel(slot);

            Assert.Same(io, node.MostNestedWrappedQueryResult);
            Assert.Equal(new[] { mono, stereo }, node.Select(child => child.MostNestedWrappedQueryResult));
            // An only child that is not collapsible is a node of its own, collapsing its own chain.
            Assert.Same(host, new RoutingQueryResultViewModel(host).MostNestedWrappedQueryResult);
            Assert.Same(io, new RoutingQueryResultViewModel(host).Single().MostNestedWrappedQueryResult);
        }

        [Fact]
        public void TheChildrenOfAHiddenNodeAreHiddenToo()
        {
            var component = Node("1.1.1.1.1");
            var node = new RoutingQueryResultViewModel(Node("1.1.1.1", false, true, component));

            Assert.True(node.IsHidden);
            Assert.True(node.ChildDomains.Single().IsHidden);
            Assert.False(new RoutingQueryResultViewModel(component).IsHidden);
        }

        [Fact]
        public void IntegrityChecksRejectACollectionHoldingOneResultTwice()
        {
            var node = new RoutingQueryResultViewModel(Node("1.1.1.1"));

            IntegrityChecks.Perform(new ObservableCollection<RoutingQueryResultViewModel> { node, new RoutingQueryResultViewModel(Node("1.1.1.2")) });
            Assert.Throws<InvalidOperationException>(() => IntegrityChecks.Perform(new ObservableCollection<RoutingQueryResultViewModel> { node, node }));
        }
    }
}
