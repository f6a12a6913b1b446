using System;
using System.Reflection;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Tests.RoutingEngine;
using RoutingEngine.ClientServices;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine.ClientServices
{
    /// <summary>
    /// The route helpers of the results caches (`NetworkTypeMemoryResolver`, internal to the part,
    /// reached by reflection): the end of a route a query looks at, and whether a route passes
    /// through a domain; on a route the routing engine's router makes from Line to Recorder.
    /// </summary>
    [Collection("Routing engine")]
    public class RouteEndTests
    {
        private static readonly Type s_helpers =
            typeof(IconInvokerServerLayout).Assembly.GetType("RoutingEngine.ClientServices.NetworkTypeMemoryResolver", true);

        private static object Call(string name, params object[] args)
        {
            return s_helpers.GetMethod(name, BindingFlags.Public | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void ASourceQueryLooksAtTheDestinationAndARouteJoinsTheDomainsAtItsEnds()
        {
            Assert.Equal(new[] { Result.Ok }, RoutingFixture.Make(RoutingFixture.Line, RoutingFixture.Recorder));
            Route route = RoutingFixture.Find(RoutingFixture.Line, RoutingFixture.Recorder);
            try
            {
                using (var query = new RoutesQuery(QuerySubjects.BuildFromDomain(RoutingFixture.Line, RoutingFixture.Router), RoutingFixture.Router))
                {
                    Assert.Equal(RoutingFixture.Recorder.Address, (Address)Call("ProcessIcon", route, query));
                }

                Assert.True((bool)Call("JoinDirectory", route, RoutingFixture.Line));
                Assert.True((bool)Call("JoinDirectory", route, RoutingFixture.Recorder));
                Assert.False((bool)Call("JoinDirectory", route, RoutingFixture.Mic));
            }
            finally
            {
                RoutingFixture.Router.RoutingServer.DropRoutes(new[] { route });
            }
        }
    }
}
