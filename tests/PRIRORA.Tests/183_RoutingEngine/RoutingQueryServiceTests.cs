using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Groups;
using PRIRORA.Tests.NetworkUtilsPlatform;
using PRIRORA.Tests.RoutingEngine;
using PRIRORA.UtilsLib.Composition;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine.ClientServices
{
    /// <summary>
    /// The routing query service as the routing server offers it: MEF composes the part (its
    /// subject converter and the service's descriptor), the service runs per client session over
    /// net.tcp on this machine with the router of the routing engine as its context, and a client
    /// starts a session on a subject and receives the domains it can be routed with through its
    /// callback. The network is a grouped host "QueryRack" with one input and two outputs on the
    /// application layer, the input routed to the first output.
    /// </summary>
    [Collection("Routing engine")]
    public class RoutingQueryServiceTests
    {
        private sealed class Callback : IQueryServiceCallback
        {
            public readonly BlockingCollection<SubjectAndQueryResults[]> Results = new BlockingCollection<SubjectAndQueryResults[]>();

            public void ProcessMessage(MsgEventArgs message) { }
            public void HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] queryResults) => Results.Add(queryResults);
            public void HandleRefreshedResults(SubjectAndQueryResults[] refreshedResults) { }
            public void HandleRemovedResults(SubjectAndQueryResults[] removedResults) { }
            public void HandleRefreshedSubjects(SubjectCollection subjects) { }
            public void HandleIsSessionBusyChanged(bool isSessionBusy) { }
        }

        private static IEnumerable<RoutingQueryResult> Flatten(IEnumerable<RoutingQueryResult> results)
        {
            return results.SelectMany(result => new[] { result }.Concat(Flatten(result.Nested)));
        }

        [Fact]
        public void ASessionOnAnInputAnswersThroughTheCallbackWithTheOutputsItCanBeAndIsRoutedTo()
        {
            var router = RoutingFixture.Router;
            var rack = new Host(new HostID(0x1831), "QueryRack");
            var local = new SubHost(rack, 1, "Local");
            var slot = new Slot(local, 1, "1");
            var inputs = new Io(slot, 1, IoStyle.Source, "Inputs", Signals.Audio, 1);
            var outputs = new Io(slot, 2, IoStyle.Destination, "Outputs", Signals.Audio, 1);
            var input = new Component(inputs, 1, "In", Signals.Audio, 1);
            var routed = new Component(outputs, 1, "Main", Signals.Audio, 1);
            var free = new Component(outputs, 2, "Aux", Signals.Audio, 1);
            foreach (var domain in new Domain[] { rack, local, slot, inputs, outputs, input, routed, free })
            {
                domain.Layers = Layers.Application;
            }
            NetManager.Instance.Domains.Register(rack);
            NetManager.Instance.Domains.AssignToGroup(rack.Address, new GroupingID("Query"));
            router.RouteStreamer.RegisterStreamingNode(RoutingFixture.Nodes.BuildNode(rack));
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(input, routed));

            var container = new CompositionContainer(new AssemblyCatalog(typeof(RoutingQueryService).Assembly));
            container.ComposeExportedValue(NetManager.Instance.Domains);
            container.GetExportedValues<IServerBootstrapComponent>().ToArray();
            container.GetExportedValues<IDescribesService>().ToArray();

            var address = new Uri($"net.tcp://127.0.0.1:{KeepAliveServiceTests.FreePort()}/");
            var host = new ServiceHost(typeof(RoutingQueryService), address);
            host.AddServiceEndpoint(typeof(IRoutingQueryService), DefaultBindings.MakeDefaultTcpBinding(), address);
            host.Open();
            try
            {
                var callback = new Callback();
                var factory = new DuplexChannelFactory<IRoutingQueryService>(new InstanceContext(callback), DefaultBindings.MakeDefaultTcpBinding(), new EndpointAddress(address));
                var client = factory.CreateChannel();
                var subject = new AddressedSubject(input.Address.ToString());

                client.SubscribeCallback();
                Assert.Equal(input.Address, client.GetSubjectDomainAddress(subject));
                Assert.True(client.StartSession(new SubjectCollection(new Subject[] { subject }, IoStyle.Source, SubjectStyle.Selection)));

                Assert.True(callback.Results.TryTake(out var results, TimeSpan.FromSeconds(30)));
                var answer = Assert.Single(results);
                Assert.Equal(subject, answer.Subject);
                var found = Flatten(answer.QueryResults).Where(result => result.AddressString.StartsWith(rack.Address.ToString())).ToArray();
                var main = Assert.Single(found, result => result.AddressString == routed.Address.ToString());
                var aux = Assert.Single(found, result => result.AddressString == free.Address.ToString());
                Assert.True(main.SubjectIsRoutable && main.SubjectIsRouted);
                Assert.True(aux.SubjectIsRoutable && !aux.SubjectIsRouted);
                Assert.DoesNotContain(found, result => result.AddressString == input.Address.ToString());

                client.StopSession();
                factory.Close();
            }
            finally
            {
                host.Close();
            }
        }
    }
}
