using System.Collections.Generic;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;

namespace PRIRORA.Tests.RoutingEngine
{
    /// <summary>
    /// A routing client (as the console's routing client is) that records what it is told.
    /// </summary>
    internal sealed class RecordingClient : IRoutingClient
    {
        public readonly List<string> Events = new List<string>();

        public RecordingClient(HostID clientId)
        {
            ClientId = clientId;
        }

        public HostID ClientId { get; }

        public void HandleRouteMade(Route route) => Record("made", route);

        public void HandleRouteUnmade(Route route) => Record("unmade", route);

        public void HandleRouteInitialised(Route route) => Record("initialised", route);

        public void HandleRouteAdjusted(Route route) => Record("adjusted", route);

        public void HandleMakeRouteFailed(Route failedRoute, Result failureResult) => Record("failed " + failureResult, failedRoute);

        private void Record(string what, Route route)
        {
            lock (Events) Events.Add(what + " " + route.Source.Address + ">" + route.Destination.Address);
        }
    }
}
