/*
 * Turns a run of RouteMadeAction items into a list of routes and hands that list to the session's
 * TestDomainAndReplaceDomain in a single call; the maintainer queues one RouteMadeAction per
 * RouteMade event.
 */
using System;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Consumer of <see cref="RouteMadeConsumer.RouteMadeAction"/>.
    /// </summary>
    internal sealed class RouteMadeConsumer : QueryStateActionConsumer
    {
        public RouteMadeConsumer()
        { }

        /// <summary>
        /// False, so ConsumeActions still runs this consumer after another consumer has refreshed
        /// the session in the same batch.
        /// </summary>
        public override bool RefreshesSession => false;

        public override bool CanConsume(Type actionType)
        {
            return actionType == typeof(RouteMadeAction);
        }
        /// <summary>
        /// Consumes actions of type <see cref="RouteMadeConsumer.RouteMadeAction"/>.
        /// </summary>
        /// <param name="actions">The actions to consume.</param>
        /// <param name="session">The consumer of the actions.</param>
        public override bool Consume(IEnumerable<Object> actions, ComponentResolverDirectoryManager session)
        {
            List<PRIRORA.RoutingEngine.Route> routes = new List<PRIRORA.RoutingEngine.Route>();

            foreach (object action in actions)
            {
                // Items of any other type are skipped rather than throwing.
                if (action is RouteMadeAction made)
                {
                    routes.Add(made.Route);
                }
            }

            session.TestDomainAndReplaceDomain(routes);

            // Returning false leaves the maintainer's hasRefreshed flag unchanged.
            return false;
        }

        public class RouteMadeAction
        {
            private readonly PRIRORA.RoutingEngine.Route route;

            public RouteMadeAction(PRIRORA.RoutingEngine.Route route)
            {
                this.route = route;
            }

            public PRIRORA.RoutingEngine.Route Route => route;
        }

    }
}
