/*
 * Builds the patch list by mapping each domain returned by
 * DatabaseStackActivityQueue.ConnectEmulator to the first route to or from its address. It then
 * hands that map to the manager's ChangeVector to turn it into patches.
 */
using PRIRORA.RoutingEngine;

using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PatchRouting
{
    /// <summary>
    /// Builds the patch list from the routes of the local patch domains
    /// </summary>
    class ImageHelperActivityQueue
    {
        private readonly AssistantManagerActivityQueue managerActivities;

        public ImageHelperActivityQueue(AssistantManagerActivityQueue manager)
        {
            this.managerActivities = manager;
        }

        public const string currentKeywords = "Patching.csv";

        public IEnumerable<AssistantConverterActivityQueue> BuildAssistant()
        {
            // ToDictionary throws if ConnectEmulator yields the same domain twice. A domain with
            // no route maps to null.
            var remote = DatabaseStackActivityQueue.ConnectEmulator().ToDictionary(q => q, FindRoute);
            var route = managerActivities.ChangeVector(remote);
            return route;
        }

        private Route FindRoute(Domain domain)
        {
            // FirstOrDefault gives null when the address has no routes.
            var routeSet = RouteDatabase.Instance.GetRoutesToOrFrom(domain.Address).Select(q => q).FirstOrDefault();
            return routeSet;
        }
    }
}
