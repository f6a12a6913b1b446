using System;
using System.Collections.Concurrent;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.ConsoleIO;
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
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;
using Xunit;

namespace PRIRORA.Tests.RoutingViewModels
{
    /// <summary>
    /// The routed domains query as an event's routing panel uses it: the view model connects through
    /// the remoting framework to the routes query service and the domain display-name query service
    /// (composed with MEF as the routing server does, run on the routing engine's router and offered
    /// as the audio server's over net.tcp on this machine), runs a session on an output and holds the
    /// domains routed to it as result trees and their display names. The network is a grouped host
    /// "RoutedRack" with one input routed to its one output.
    /// </summary>
    [Collection("Remote services")]
    public class RoutedDomainsQueryTests
    {
        private sealed class TestLocalHost : IProvidesLocalHost
        {
            public Host LocalHost { get; set; }
        }

        private static bool Answered(BlockingCollection<string> changes, TimeSpan wait)
        {
            var until = DateTime.UtcNow + wait;
            while (changes.TryTake(out var change, until - DateTime.UtcNow > TimeSpan.Zero ? until - DateTime.UtcNow : TimeSpan.Zero))
            {
                if (change == "ResultsStrings")
                {
                    return true;
                }
            }
            return false;
        }

        private static System.Collections.Generic.IEnumerable<RoutingQueryResultViewModel> Flatten(RoutingQueryResultViewModel node)
        {
            return new[] { node }.Concat(node.SelectMany(Flatten));
        }

        [Fact]
        public void ASessionOnAnOutputHoldsTheInputRoutedToItAndItsDisplayName()
        {
            var router = RoutingFixture.Router;
            var rack = new Host(new HostID(0x1814), "RoutedRack");
            var local = new SubHost(rack, 1, "Local");
            var slot = new Slot(local, 1, "1");
            var inputs = new Io(slot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1);
            var outputs = new Io(slot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1);
            var input = new Component(inputs, 1, "In", Signals.Audio, 1);
            var output = new Component(outputs, 1, "Main", Signals.Audio, 1);
            foreach (var domain in new Domain[] { rack, local, slot, inputs, outputs, input, output })
            {
                domain.Layers = Layers.Application;
            }
            NetManager.Instance.Domains.Register(rack);
            NetManager.Instance.Domains.AssignToGroup(rack.Address, new GroupingID("Routed"));
            router.RouteStreamer.RegisterStreamingNode(RoutingFixture.Nodes.BuildNode(rack));
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(input, output));

            // The display-name service reads the local host's sub-hosts once, when its type is first used.
            var hosts = Singleton<LocalHostProviderManager>.Instance;
            var formerProvider = hosts.LocalHostProvider;
            var replaced = formerProvider == null || formerProvider.LocalHost == null;
            if (replaced)
            {
                hosts.RegisterLocalHostProvider(new TestLocalHost { LocalHost = rack });
            }
            RuntimeHelpers.RunClassConstructor(typeof(DomainDisplayNameQueryService).TypeHandle);
            if (replaced && formerProvider != null)
            {
                hosts.RegisterLocalHostProvider(formerProvider);
            }

            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            var container = new CompositionContainer(new AssemblyCatalog(typeof(RoutesQueryService).Assembly));
            container.ComposeExportedValue(NetManager.Instance.Domains);
            container.GetExportedValues<IServerBootstrapComponent>().ToArray();
            var descriptors = container.GetExportedValues<IDescribesService>().ToArray();
            var contracts = new[] { typeof(IRoutesQueryService), typeof(IDomainDisplayNameQueryService) };
            foreach (var contract in contracts)
            {
                descriptors.Single(descriptor => descriptor.ServiceContractType == contract).BuildAndOpenManagedService();
            }
            AudioServerPeerInformation.Offer(RemoteServiceTests.OpenedTcpService<IRoutesQueryService>(), RemoteServiceTests.OpenedTcpService<IDomainDisplayNameQueryService>());

            var query = new RoutedDomainsQueryViewModel(new ServiceClientContextProvider("RoutedDomainsQueryTests"));
            var changes = new BlockingCollection<string>();
            query.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);
            try
            {
                query.Load();
                var routed = new RoutingQueryResultViewModel(new RoutingQueryResult { AddressString = output.Address.ToString() });
                var expectedName = DomainDisplayNameGenerator.BuildPhysicalDomainName(input.Address, true).DisplayDomainName();

                // Until the callback is subscribed and the display-name service reached, the session is run again.
                Assert.True(DiscoverableNetworkDatabase.WaitFor(() =>
                {
                    query.Run(routed, IoStyle.Destination);
                    return Answered(changes, TimeSpan.FromSeconds(5)) && query.ResultsStrings.Count == 1 && query.ResultsStrings[0].Count > 0;
                }, TimeSpan.FromSeconds(40)));

                var tree = Assert.Single(query.ResultsTreeFirst);
                Assert.True(Flatten(tree).Single(result => result.MostNestedWrappedQueryResult.AddressString == input.Address.ToString()).MostNestedWrappedQueryResult.SubjectIsRouted);
                Assert.Equal(new[] { expectedName }, query.ResultsStrings[0]);
            }
            finally
            {
                query.Clear();
                AudioServerPeerInformation.Withdraw(contracts.Select(contract => contract.ToString()).ToArray());
                foreach (var service in NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Where(service => contracts.Any(contract => contract.ToString() == service.ServiceTypeName)))
                {
                    service.CloseService();
                }
            }
        }

        [Fact]
        public void ARemovedResultTakesAllItsDisplayNamesWithIt()
        {
            var rack = new Host(new HostID(0x1815), "RemovedRack");
            var local = new SubHost(rack, 1, "Local");
            var slot = new Slot(local, 1, "1");
            var inputs = new Io(slot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1);
            var left = new Component(inputs, 1, "Left", Signals.Audio, 1);
            var right = new Component(inputs, 2, "Right", Signals.Audio, 1);
            foreach (var domain in new Domain[] { rack, local, slot, inputs, left, right })
            {
                domain.Layers = Layers.Application;
            }
            NetManager.Instance.Domains.Register(rack);
            NetManager.Instance.Domains.AssignToGroup(rack.Address, new GroupingID("Removed"));

            // The display-name service reads the local host's sub-hosts once, when its type is first used.
            var hosts = Singleton<LocalHostProviderManager>.Instance;
            var formerProvider = hosts.LocalHostProvider;
            var replaced = formerProvider == null || formerProvider.LocalHost == null;
            if (replaced)
            {
                hosts.RegisterLocalHostProvider(new TestLocalHost { LocalHost = rack });
            }
            RuntimeHelpers.RunClassConstructor(typeof(DomainDisplayNameQueryService).TypeHandle);
            if (replaced && formerProvider != null)
            {
                hosts.RegisterLocalHostProvider(formerProvider);
            }

            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            var container = new CompositionContainer(new AssemblyCatalog(typeof(RoutesQueryService).Assembly));
            container.ComposeExportedValue(NetManager.Instance.Domains);
            container.GetExportedValues<IServerBootstrapComponent>().ToArray();
            var contract = typeof(IDomainDisplayNameQueryService);
            container.GetExportedValues<IDescribesService>().Single(descriptor => descriptor.ServiceContractType == contract).BuildAndOpenManagedService();
            AudioServerPeerInformation.Offer(RemoteServiceTests.OpenedTcpService<IDomainDisplayNameQueryService>());

            var query = new RoutedDomainsQueryViewModel(new ServiceClientContextProvider("RoutedDomainsQueryTests.Removed"));
            try
            {
                var subject = new AddressedSubject(inputs.Address.ToString());
                var result = new RoutingQueryResult
                {
                    AddressString = inputs.Address.ToString(),
                    Nested = new[] { left, right }.Select(component => new RoutingQueryResult { AddressString = component.Address.ToString() }).ToList()
                };

                // Until the display-name service is reached, the result has no names.
                Assert.True(DiscoverableNetworkDatabase.WaitFor(() => query.TraverseTree(result).Count() == 2, TimeSpan.FromSeconds(40)));
                query.BuildResults(new PRIRORA.NetworkTypes.Routing.SubjectCollection(subject, IoStyle.Source, 0), new[] { new SubjectAndQueryResults(subject, new[] { result }, 0) });
                Assert.Equal(2, query.ResultsStrings[0].Count);

                query.RemoveFromResults(new[] { new SubjectAndQueryResults(subject, new[] { result }, 0) });

                Assert.Empty(query.ResultsTreeFirst);
                Assert.Empty(query.ResultsStrings[0]);
            }
            finally
            {
                query.Clear();
                AudioServerPeerInformation.Withdraw(contract.ToString());
                foreach (var service in NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Where(service => service.ServiceTypeName == contract.ToString()))
                {
                    service.CloseService();
                }
            }
        }
    }
}
