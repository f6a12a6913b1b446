/*
 * Handles route events for a query session: AttachConnection accepts only the nested
 * PackageDictionaryGroupAttribute type, and DeployControl takes the Route of each such event,
 * skips other objects, passes the routes to CleanDiskAndClearServer and returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Querying.Sessions;

namespace RoutingEngine.ClientServices
{
    internal sealed class TreeNodeDesignerGroupAttribute : SymbolSettingsGroupAttribute
    {
        public TreeNodeDesignerGroupAttribute()
        {
        }

        public override bool ClearServer => false;

        public override bool AttachConnection(Type eventType)
        {
            return eventType == typeof(PackageDictionaryGroupAttribute);
        }

        public override bool DeployControl(IEnumerable<object> events, QuerySession session)
        {
            // The route sequence is deferred, so it is evaluated only when CleanDiskAndClearServer
            // enumerates it.
            var routes = from routeNode in events.OfType<PackageDictionaryGroupAttribute>()
                    select routeNode.Route;
            session.CleanDiskAndClearServer(routes);
            return false;
        }

        /// <summary>
        /// Immutable holder for one Route, set in the constructor.
        /// </summary>
        public class PackageDictionaryGroupAttribute
        {
            public PackageDictionaryGroupAttribute(Route route)
            {
                this.route = route;
            }

            public Route Route => route;

            private readonly Route route;
        }
    }
}
