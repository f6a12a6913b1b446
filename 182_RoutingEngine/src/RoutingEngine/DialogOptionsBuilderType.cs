/*
 * Holds a route together with the routing context it belongs to and renders that route as
 * decorated text through the context's net manager. Disposing clears both references, so a later
 * ToString fails with ObjectDisposedException rather than rendering stale data.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
    internal sealed class DialogOptionsBuilderType : IDisposable
    {
        public DialogOptionsBuilderType(Route route,
                                        IRoutingContext context)
        {
            Route = route;
            Context = context;
        }

        public Route Route
        {
            get;
            private set;
        }

        public IRoutingContext Context
        {
            get;
            private set;
        }

        private NetManager Manager
        {
            get
            {
                IRoutingContext context = Context;
                // Context is null only after Dispose(true). In ToString this argument is evaluated
                // before the call runs, so a disposed instance throws here even though Route is
                // null too.
                if (context == null) throw new ObjectDisposedException("RouteStateChanger has been disposed");
                return context.NetManager; 
            }
        }

        public override string ToString()
        {
            return Route.ToDecoratedString(Manager, DecoratedStringFlags.None);
        }

        ~DialogOptionsBuilderType()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        private void Dispose(bool disposing)
        {
            // The finalizer passes false, so it leaves the fields alone. Only an explicit Dispose
            // call clears them.
            if (!disposing) return;
            Context = null;
            Route = null;
        }
    }
}
