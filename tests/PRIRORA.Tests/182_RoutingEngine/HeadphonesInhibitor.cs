using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// A routing inhibitor as other parts export them: it holds back every route to the desk's
    /// headphones and records what the routing server asks of it.
    /// </summary>
    [Export(typeof(IInhibitsRouting))]
    public sealed class HeadphonesInhibitor : IInhibitsRouting
    {
        public static readonly List<string> Calls = new List<string>();

        public void HandlePrepare() => Record("prepare");

        public bool IsRouteInhibited(Route route) => route.Destination.Address == RoutingFixture.Headphones.Address;

        public void HandleInhibitedRoute(Route route) => Record("inhibited " + route.Source.Address);

        public void HandleCleanup() => Record("cleanup");

        private static void Record(string call)
        {
            lock (Calls) Calls.Add(call);
        }
    }
}
