/*
 * Holds a route with its routing context, renders the route's decorated name through the context's
 * NetManager, and on Dispose drops both references so later rendering fails.
 */
using System;

using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    sealed class ConditionScopeConditionSet : IDisposable
    {
        Route route;
        IRoutingContext routingContext;

        public ConditionScopeConditionSet(Route route, IRoutingContext context)
        {
            Route = route;
            Context = context;
        }

        public Route Route
        {
            get
            {
                return route;
            }
            private set
            {
                this.route = value;
            }
        }

        public IRoutingContext Context
        {
            get
            {
                return routingContext;
            }
            private set
            {
                routingContext = value;
            }
        }

        PRIRORA.SolraLor.NetManager NetManager
        {
            get
            {
                var context = Context;
                // A null context, after Dispose or when constructed with null, raises
                // ObjectDisposedException here instead of a NullReferenceException further on.
                if(context == null)
                    throw new ObjectDisposedException("RouteStateChanger has been disposed");
                return context.NetManager;
            }
        }

        public override string ToString()
        {
            return Route.ToDecoratedString(NetManager, PRIRORA.SolraLor.DecoratedStringFlags.Name);
        }
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Only ever called with true; a second Dispose just clears the already null fields again.
        /// </summary>
        void Dispose(bool disposing)
        {
            if(disposing)
            {
                Context = null;
                Route = null;
            }
        }
    }
}
