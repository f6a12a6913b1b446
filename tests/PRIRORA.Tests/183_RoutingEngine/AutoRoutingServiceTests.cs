using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Tests.NetworkUtilsPlatform;
using PRIRORA.Tests.RoutingEngine;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine.ClientServices
{
    /// <summary>
    /// The auto-routing service as 179's auto-route key reaches it: hosted per client session over
    /// net.tcp on this machine, a client starts a routing session under its session id and has the
    /// auto-routes it was offered made by the routing engine's router.
    /// </summary>
    [Collection("Routing engine")]
    public class AutoRoutingServiceTests
    {
        private sealed class Callback : IRoutingServiceCallback
        {
            public void ProcessMessage(MsgEventArgs message) { }
        }

        private sealed class MessageCallback : IRoutingServiceCallback
        {
            public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();

            public void ProcessMessage(MsgEventArgs message)
            {
                Messages.Add(message.Message);
            }
        }

        [Fact]
        public void AnAutoRouteOfTheSessionIsMadeByTheRouter()
        {
            var rack = RoutingQueryServiceTests.s_rack.Value;
            Assert.Null(RoutingFixture.Find(rack.Input, rack.Free));
            var serviceType = typeof(RoutingQueryService).Assembly.GetType("RoutingEngine.ClientServices.AutoRoutingService", true);
            var address = new Uri($"net.tcp://127.0.0.1:{KeepAliveServiceTests.FreePort()}/");
            var host = new ServiceHost(serviceType, address);
            host.AddServiceEndpoint(typeof(IAutoRoutingService), DefaultBindings.MakeDefaultTcpBinding(), address);
            host.Open();
            try
            {
                var factory = new DuplexChannelFactory<IAutoRoutingService>(new InstanceContext(new Callback()), DefaultBindings.MakeDefaultTcpBinding(), new EndpointAddress(address));
                var client = factory.CreateChannel();
                client.SubscribeCallback();
                Assert.True(client.StartSession(RoutingQueryServiceTests.Session(rack.Input, IoStyle.Source), int.MinValue));

                client.MakeAutoRoute(new[] { new AutoRoute { Subject = rack.Input.Address, Target = rack.Free.Address } }, int.MinValue);

                Assert.NotNull(RoutingFixture.Find(rack.Input, rack.Free));
                factory.Close();
            }
            finally
            {
                host.Close();
                var route = RoutingFixture.Find(rack.Input, rack.Free);
                if (route != null)
                {
                    RoutingFixture.Router.RoutingServer.DropRoutes(new[] { route });
                }
            }
        }

        [Fact]
        public void AMissingAutoRouteListIsAnsweredWithAnErrorMessage()
        {
            var rack = RoutingQueryServiceTests.s_rack.Value;
            var serviceType = typeof(RoutingQueryService).Assembly.GetType("RoutingEngine.ClientServices.AutoRoutingService", true);
            var address = new Uri($"net.tcp://127.0.0.1:{KeepAliveServiceTests.FreePort()}/");
            var host = new ServiceHost(serviceType, address);
            host.AddServiceEndpoint(typeof(IAutoRoutingService), DefaultBindings.MakeDefaultTcpBinding(), address);
            host.Open();
            try
            {
                var callback = new MessageCallback();
                var factory = new DuplexChannelFactory<IAutoRoutingService>(new InstanceContext(callback), DefaultBindings.MakeDefaultTcpBinding(), new EndpointAddress(address));
                var client = factory.CreateChannel();
                client.SubscribeCallback();
                Assert.True(client.StartSession(RoutingQueryServiceTests.Session(rack.Input, IoStyle.Source), int.MinValue));

                client.MakeAutoRoute(null, int.MinValue);

                // The client is told that the routes it sent are invalid.
                var told = false;
                while (!told && callback.Messages.TryTake(out var message, TimeSpan.FromSeconds(10)))
                {
                    told = message.Contains("provided domains are invalid");
                }
                Assert.True(told);
                factory.Close();
            }
            finally
            {
                host.Close();
            }
        }

        [Fact]
        public void ASessionWhoseSubjectsCannotBeginIsRefused()
        {
            _ = RoutingQueryServiceTests.s_rack.Value;
            var serviceType = typeof(RoutingQueryService).Assembly.GetType("RoutingEngine.ClientServices.AutoRoutingService", true);
            var address = new Uri($"net.tcp://127.0.0.1:{KeepAliveServiceTests.FreePort()}/");
            var host = new ServiceHost(serviceType, address);
            host.AddServiceEndpoint(typeof(IAutoRoutingService), DefaultBindings.MakeDefaultTcpBinding(), address);
            host.Open();
            try
            {
                var factory = new DuplexChannelFactory<IAutoRoutingService>(new InstanceContext(new Callback()), DefaultBindings.MakeDefaultTcpBinding(), new EndpointAddress(address));
                var client = factory.CreateChannel();
                client.SubscribeCallback();
                // A null subject makes the session fail to begin, so the start reports false.
                Assert.False(client.StartSession(new SubjectCollection(new Subject[] { null }, IoStyle.Source, SubjectStyle.Selection), int.MinValue));
                factory.Close();
            }
            finally
            {
                host.Close();
            }
        }
    }
}
