using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying.Maintenance;
using RoutingEngine.ClientServices;
using Xunit;

namespace PRIRORA.Tests.RoutingEngine.ClientServices
{
    /// <summary>
    /// The update processors of the query sessions' upkeep (internal to the part, reached by
    /// reflection) and the subject checks of the routing requests.
    /// </summary>
    public class UpdateProcessorsTests
    {
        private sealed class RoutesHandler : IHandlesRoutingServerUpdates
        {
            public readonly List<List<Route>> Made = new List<List<Route>>();
            public bool HasValidProcessingData { get { return true; } }
            public void HandleRoutesMade(List<Route> routeData) { Made.Add(routeData); }
            public void HandleRoutesUnmade(List<Route> routeData) { }
        }

        [Fact]
        public void RouteMadeProcessorTakesOnlyMadeUpdatesAndHandsTheirRoutesToTheHandlerInOneCall()
        {
            Assembly part = typeof(IconInvokerServerLayout).Assembly;
            Type processorType = part.GetType("RoutingEngine.ClientServices.DialogSettingsActivityQueue", true);
            Type madeType = part.GetType("RoutingEngine.ClientServices.DialogSettingsActivityQueue+RouteMadeUpdate", true);
            Type unmadeType = part.GetType("RoutingEngine.ClientServices.ServerScopeActivityQueue+RouteUnmadeUpdate", true);
            object processor = Activator.CreateInstance(processorType);

            var canProcess = processorType.GetMethod("CanProcess");
            Assert.True((bool)canProcess.Invoke(processor, new object[] { madeType }));
            Assert.False((bool)canProcess.Invoke(processor, new object[] { unmadeType }));

            object[] updates = { Activator.CreateInstance(madeType, new object[] { null }), "not an update", Activator.CreateInstance(madeType, new object[] { null }) };
            var handler = new RoutesHandler();
            var process = processorType.GetMethod("Process", new[] { typeof(IEnumerable<object>), typeof(IHandlesUpdates) });
            bool claimed = (bool)process.Invoke(processor, new object[] { updates, handler });

            Assert.False(claimed);
            Assert.Single(handler.Made);
            Assert.Equal(2, handler.Made[0].Count);
        }

        [Fact]
        public void SubjectsWithoutAnAddressRejectTheWholeRequest()
        {
            var trace = new TraceSource("UpdateProcessorsTests", SourceLevels.Off);
            IList<AddressedSubject> none = new List<AddressedSubject>();
            IList<AddressedSubject> oneInvalid = new List<AddressedSubject> { new AddressedSubject(string.Empty) };

            Assert.Null(none.DeployIcon(trace, "test"));
            Assert.Null(oneInvalid.DeployIcon(trace, "test"));
        }
    }
}
