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
    /// callback, and of the routes made while the session runs. The network is a grouped host
    /// "QueryRack" with one input and three outputs on the application layer, the input routed to
    /// the first output.
    /// </summary>
    [Collection("Routing engine")]
    public class RoutingQueryServiceTests
    {
        internal sealed class Callback : IQueryServiceCallback
        {
            public readonly BlockingCollection<SubjectAndQueryResults[]> Results = new BlockingCollection<SubjectAndQueryResults[]>();
            public readonly BlockingCollection<SubjectAndQueryResults[]> Refreshed = new BlockingCollection<SubjectAndQueryResults[]>();

            public void ProcessMessage(MsgEventArgs message) { }
            public void HandleQueryResults(SubjectCollection subjects, SubjectAndQueryResults[] queryResults) => Results.Add(queryResults);
            public void HandleRefreshedResults(SubjectAndQueryResults[] refreshedResults) => Refreshed.Add(refreshedResults);
            public void HandleRemovedResults(SubjectAndQueryResults[] removedResults) { }
            public void HandleRefreshedSubjects(SubjectCollection subjects) { }
            public void HandleIsSessionBusyChanged(bool isSessionBusy) { }
        }

        private static IEnumerable<RoutingQueryResult> Flatten(IEnumerable<RoutingQueryResult> results)
        {
            return results.SelectMany(result => new[] { result }.Concat(Flatten(result.Nested)));
        }

        /// <summary>The rack, routed as the summary says, and the part composed, once per process.</summary>
        internal sealed class Rack
        {
            public Component Input, Routed, Free, Spare;

            public Rack()
            {
                var router = RoutingFixture.Router;
                var rack = new Host(new HostID(0x1831), "QueryRack");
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
                NetManager.Instance.Domains.AssignToGroup(rack.Address, new GroupingID("Query"));
                router.RouteStreamer.RegisterStreamingNode(RoutingFixture.Nodes.BuildNode(rack));
                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(Input, Routed));

                var container = new CompositionContainer(new AssemblyCatalog(typeof(RoutingQueryService).Assembly));
                container.ComposeExportedValue(NetManager.Instance.Domains);
                container.GetExportedValues<IServerBootstrapComponent>().ToArray();
                container.GetExportedValues<IDescribesService>().ToArray();
            }
        }

        internal static readonly Lazy<Rack> s_rack = new Lazy<Rack>(() => new Rack());

        /// <summary>Hosts the service for one client session over net.tcp on this machine.</summary>
        internal static void WithSession<TService, TContract>(Action<TContract, Callback> use) where TContract : class, IQueryService
        {
            var address = new Uri($"net.tcp://127.0.0.1:{KeepAliveServiceTests.FreePort()}/");
            var host = new ServiceHost(typeof(TService), address);
            host.AddServiceEndpoint(typeof(TContract), DefaultBindings.MakeDefaultTcpBinding(), address);
            host.Open();
            try
            {
                var callback = new Callback();
                var factory = new DuplexChannelFactory<TContract>(new InstanceContext(callback), DefaultBindings.MakeDefaultTcpBinding(), new EndpointAddress(address));
                var client = factory.CreateChannel();
                client.SubscribeCallback();
                use(client, callback);
                client.StopSession();
                factory.Close();
            }
            finally
            {
                host.Close();
            }
        }

        internal static SubjectCollection Session(Component component, IoStyle ioStyle)
        {
            return new SubjectCollection(new Subject[] { new AddressedSubject(component.Address.ToString()) }, ioStyle, SubjectStyle.Selection);
        }

        private static RoutingQueryResult Find(IEnumerable<SubjectAndQueryResults> results, Component component)
        {
            return Flatten(results.SelectMany(result => result.QueryResults)).SingleOrDefault(result => result.AddressString == component.Address.ToString());
        }

        [Fact]
        public void ASessionOnAnInputAnswersThroughTheCallbackWithTheOutputsItCanBeAndIsRoutedTo()
        {
            var rack = s_rack.Value;
            WithSession<RoutingQueryService, IRoutingQueryService>((client, callback) =>
            {
                Assert.Equal(rack.Input.Address, client.GetSubjectDomainAddress(new AddressedSubject(rack.Input.Address.ToString())));
                Assert.True(client.StartSession(Session(rack.Input, IoStyle.Source)));

                Assert.True(callback.Results.TryTake(out var results, TimeSpan.FromSeconds(30)));
                var answer = Assert.Single(results);
                Assert.Equal(new AddressedSubject(rack.Input.Address.ToString()), answer.Subject);
                var main = Find(results, rack.Routed);
                var aux = Find(results, rack.Free);
                Assert.True(main.SubjectIsRoutable && main.SubjectIsRouted);
                Assert.True(aux.SubjectIsRoutable && !aux.SubjectIsRouted);
                Assert.Null(Find(results, rack.Input));
            });
        }

        [Fact]
        public void AnAddressingScopeSetBeforeTheSessionLimitsItsResultsToTheScopedDomains()
        {
            var rack = s_rack.Value;
            WithSession<RoutingQueryService, IRoutingQueryService>((client, callback) =>
            {
                client.SetAddressingScope(AddressingScope.Build(new[] { rack.Free.Address }));
                Assert.True(client.StartSession(Session(rack.Input, IoStyle.Source)));

                Assert.True(callback.Results.TryTake(out var results, TimeSpan.FromSeconds(30)));
                var only = Assert.Single(Assert.Single(results).QueryResults);
                Assert.Equal(rack.Free.Address.ToString(), only.AddressString);
                Assert.True(only.SubjectIsRoutable);
            });
        }

        [Fact]
        public void ARouteMadeDuringTheSessionRefreshesTheResultItPassesThrough()
        {
            var rack = s_rack.Value;
            WithSession<RoutingQueryService, IRoutingQueryService>((client, callback) =>
            {
                Assert.True(client.StartSession(Session(rack.Input, IoStyle.Source)));
                Assert.True(callback.Results.TryTake(out _, TimeSpan.FromSeconds(30)));

                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(rack.Input, rack.Spare));

                // The refreshed results are those the route passes through, each with what it nests.
                Assert.True(callback.Refreshed.TryTake(out var refreshed, TimeSpan.FromSeconds(30)));
                var passed = refreshed.SelectMany(result => result.QueryResults).ToArray();
                Assert.True(Assert.Single(passed, result => result.AddressString == rack.Spare.Address.ToString()).SubjectIsRouted);
                Assert.DoesNotContain(passed, result => result.AddressString == rack.Free.Address.ToString());
            });
        }

        [Fact]
        public void ASessionWhoseSubjectsCannotBeginIsRefused()
        {
            _ = s_rack.Value;
            WithSession<RoutingQueryService, IRoutingQueryService>((client, callback) =>
            {
                // A null subject makes the session fail to begin, so the start reports false.
                Assert.False(client.StartSession(new SubjectCollection(new Subject[] { null }, IoStyle.Source, SubjectStyle.Selection)));
            });
        }

        [Fact]
        public void ARoutesSessionOnAnOutputAnswersWithTheInputRoutedToIt()
        {
            var rack = s_rack.Value;
            WithSession<RoutesQueryService, IRoutesQueryService>((client, callback) =>
            {
                Assert.True(client.StartSession(Session(rack.Routed, IoStyle.Destination)));

                Assert.True(callback.Results.TryTake(out var results, TimeSpan.FromSeconds(30)));
                Assert.True(Find(results, rack.Input).SubjectIsRouted);
                Assert.Null(Find(results, rack.Free));
            });
        }
    }
}
