using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using RoutingEngine.ClientServices;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine.ClientServices
{
    /// <summary>
    /// The query sessions' upkeep queue (internal to the part, reached by reflection): routes made
    /// and unmade through the routing server reach the session's handler in batches, through the
    /// update processors.
    /// </summary>
    [Collection("Routing engine")]
    public class SessionUpkeepQueueTests
    {
        private sealed class Handler : IHandlesRoutingServerUpdates, IHandlesDomainManagerUpdates
        {
            public readonly List<Route> Made = new List<Route>();
            public readonly List<Route> Unmade = new List<Route>();
            public bool HasValidProcessingData { get { return true; } }
            public void HandleRoutesMade(List<Route> routeData) { lock (Made) Made.AddRange(routeData); }
            public void HandleRoutesUnmade(List<Route> routeData) { lock (Unmade) Unmade.AddRange(routeData); }
            public bool HandleDomainUnregistered(Address address) { return false; }
            public void HandleDomainUnregistrationsFinished() { }
            public void HandleDomainNamesChanged(List<NameChangedEventArgs<Address>> namesChangedData) { }
            public void HandleDomainStatusChanged(List<NetworkStatusEventArgs<Address>> networkStatusData) { }
        }

        private sealed class Context : ISessionContext
        {
            public IRoutingContext RoutingContext { get { return RoutingFixture.Router; } }
            public SeverityTraceSource Trace { get; } = new SeverityTraceSource("SessionUpkeepQueueTests");
            public Layers RoutingLayers { get { return default(Layers); } }
            public Domain ConvertSubjectToDomain(Subject subject) { return null; }
            public void SendMessage(PRIRORA.NetworkTypes.MsgEventArgs message) { }
        }

        private static bool Within(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(20);
            }
            return condition();
        }

        [Fact]
        public void RoutesMadeAndUnmadeReachTheSessionHandler()
        {
            var handler = new Handler();
            var queueType = typeof(IconInvokerServerLayout).Assembly.GetType("RoutingEngine.ClientServices.ControlProviderActivityQueue", true);
            var queue = (IDisposable)Activator.CreateInstance(queueType, handler, handler, new Context());
            Route route = null;
            try
            {
                Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.Line, RoutingFixture.Recorder));
                route = RoutingFixture.Find(RoutingFixture.Line, RoutingFixture.Recorder);
                Assert.True(Within(() => { lock (handler.Made) return handler.Made.Contains(route); }));

                RoutingFixture.Router.RoutingServer.DropRoutes(new[] { route });
                Assert.True(Within(() => { lock (handler.Unmade) return handler.Unmade.Contains(route); }));
            }
            finally
            {
                queue.Dispose();
                if (RoutingFixture.Find(RoutingFixture.Line, RoutingFixture.Recorder) != null)
                {
                    RoutingFixture.Router.RoutingServer.DropRoutes(new[] { RoutingFixture.Find(RoutingFixture.Line, RoutingFixture.Recorder) });
                }
            }
        }
    }
}
