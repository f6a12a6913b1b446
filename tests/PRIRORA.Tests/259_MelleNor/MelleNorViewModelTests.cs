using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.MelleNor.ViewModels.Live;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Routing.ViewModels;
using PRIRORA.Routing.ViewModels.MelleNor;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Tests.NetworkDatabase;
using PRIRORA.Tests.RemotingFramework;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib.Composition;
using Xunit;

namespace PRIRORA.Tests.MelleNor
{
    /// <summary>
    /// The XY routing grid's view model as the grid view uses it, its source query connected through
    /// the remoting framework to the routing query service (composed with MEF, offered as the audio
    /// server's on this machine). The network is a grouped host "XyRack" with two inputs and two
    /// outputs on the application layer; the grid shows the inputs' channels against the outputs'.
    /// </summary>
    [Collection("Remote services")]
    public class MelleNorViewModelTests : IClassFixture<MelleNorViewModelTests.ServiceClosedAtTheEnd>
    {
        public sealed class ServiceClosedAtTheEnd : IDisposable
        {
            public void Dispose()
            {
                foreach (var contract in new[] { typeof(IRoutingQueryService).ToString(), typeof(IManualRoutingService).ToString() })
                {
                    AudioServerPeerInformation.Withdraw(contract);
                    foreach (var service in NetworkServiceManagerLib.NetworkServiceManager.Instance.GetServiceList().Where(service => service.ServiceTypeName == contract))
                    {
                        service.CloseService();
                    }
                }
            }
        }

        public MelleNorViewModelTests(ServiceClosedAtTheEnd service)
        {
        }

        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(40);

        private static RoutingQueryResult Node(Domain domain, params Domain[] nested)
        {
            return new RoutingQueryResult { AddressString = domain.Address.ToString(), DisplayName = domain.Name, SubjectIsRoutable = true, Nested = nested.Select(child => Node(child)).ToList() };
        }

        [Fact]
        public void OneToOneRoutingAsksForARouteOfEachSourceToTheDestinationOnItsDiagonalAndClearingTakesThemBack()
        {
            var router = RoutingFixture.Router;
            var rack = new Host(new HostID(0x2591), "XyRack");
            var local = new SubHost(rack, 1, "Local");
            var slot = new Slot(local, 1, "1");
            var inputs = new Io(slot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1);
            var outputs = new Io(slot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1);
            var in1 = new Component(inputs, 1, "In 1", Signals.Audio, 1);
            var in2 = new Component(inputs, 2, "In 2", Signals.Audio, 1);
            var out1 = new Component(outputs, 1, "Out 1", Signals.Audio, 1);
            var out2 = new Component(outputs, 2, "Out 2", Signals.Audio, 1);
            foreach (var domain in new Domain[] { rack, local, slot, inputs, outputs, in1, in2, out1, out2 })
            {
                domain.Layers = Layers.Application;
            }
            NetManager.Instance.Domains.Register(rack);
            NetManager.Instance.Domains.AssignToGroup(rack.Address, new GroupingID("XyRoutable"));
            router.RouteStreamer.RegisterStreamingNode(RoutingFixture.Nodes.BuildNode(rack));

            Assert.True(DiscoverableNetworkDatabase.KnowsThisMachine());
            var container = new CompositionContainer(new AssemblyCatalog(typeof(RoutingQueryService).Assembly));
            container.ComposeExportedValue(NetManager.Instance.Domains);
            container.GetExportedValues<IServerBootstrapComponent>().ToArray();
            var descriptors = container.GetExportedValues<IDescribesService>().ToArray();
            descriptors.Single(descriptor => descriptor.ServiceContractType == typeof(IRoutingQueryService)).BuildAndOpenManagedService();
            descriptors.Single(descriptor => descriptor.ServiceContractType == typeof(IManualRoutingService)).BuildAndOpenManagedService();
            AudioServerPeerInformation.Offer(RemoteServiceTests.OpenedTcpService<IRoutingQueryService>(), RemoteServiceTests.OpenedTcpService<IManualRoutingService>());

            var viewModel = new MelleNorViewModel(new ServiceClientContextProvider("MelleNorViewModelTests"));
            viewModel.Load();
            viewModel.SourceOptions.SelectedRoutableDomain = new XyRoutableDomainsLeafViewModel(new RoutingQueryResultViewModel(Node(inputs, in1, in2)), null);
            viewModel.DestinationOptions.SelectedRoutableDomain = new XyRoutableDomainsLeafViewModel(new RoutingQueryResultViewModel(Node(outputs, out1, out2)), null);

            // Until the callback is subscribed the service has no one to answer, so the grid's
            // query is run again.
            Assert.True(DiscoverableNetworkDatabase.WaitFor(() =>
            {
                viewModel.UpdateGrid();
                return DiscoverableNetworkDatabase.WaitFor(() => viewModel.GridProperties.DestinationCount == 2, TimeSpan.FromSeconds(5));
            }, Timeout));

            var grid = viewModel.RoutingGridData;
            Assert.Equal(2, viewModel.GridProperties.SourceCount);
            Assert.Equal(new[] { "In 1", "In 2" }, grid.ColumnHeaders.Take(grid.VisibleColumns).Select(header => header.HeaderText));
            Assert.Equal(new[] { out1.Address.ToString(), out2.Address.ToString() }, grid.Cells[0].Take(2).Select(cell => cell.RoutingQueryResult.MostNestedWrappedQueryResult.AddressString));

            viewModel.DoOneToOneRouting(grid.Cells[0][0]);

            Assert.True(grid.Cells[0][0].IsChangeRequested && grid.Cells[1][1].IsChangeRequested);
            Assert.False(grid.Cells[0][1].IsChangeRequested || grid.Cells[1][0].IsChangeRequested);
            Assert.True(viewModel.AnyPendingInRow(grid.Cells[0][1]));

            viewModel.ClearPending();

            Assert.DoesNotContain(grid.Cells.Take(2).SelectMany(column => column.Take(2)), cell => cell.IsChangeRequested);

            // Applied, the diagonal's routes are made by the router (the manual routing service's
            // session per source); cleared from the sources, they are gone.
            Assert.True(DiscoverableNetworkDatabase.WaitFor(() =>
            {
                viewModel.DoOneToOneRouting(grid.Cells[0][0]);
                viewModel.ApplyRouting();
                return RoutingFixture.Find(in1, out1) != null && RoutingFixture.Find(in2, out2) != null;
            }, Timeout));
            Assert.Null(RoutingFixture.Find(in1, out2));
            Assert.Null(RoutingFixture.Find(in2, out1));

            viewModel.ClearRoutesFromSourceType();

            Assert.Null(RoutingFixture.Find(in1, out1));
            Assert.Null(RoutingFixture.Find(in2, out2));
            viewModel.AllowRefresh(false);
        }

        [Fact]
        public void UpdatingTheGridTellsItsNewCountOfVisibleColumnsAndRows()
        {
            var labels = new MelleNorLabelManager();
            labels.SetLabels(new[] { "In 1", "In 2", "In 3" }, new MelleNorDestinationLabel[0]);
            var grid = new MelleNorGridViewModel(new QueryResultsMelleNorViewModel(), labels, new MelleNorGridProperties());
            var changed = new List<string>();
            grid.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            grid.UpdateData();

            Assert.Equal(3, grid.VisibleColumns);
            Assert.Contains("VisibleColumns", changed);
            Assert.Contains("VisibleRows", changed);
        }
    }
}
