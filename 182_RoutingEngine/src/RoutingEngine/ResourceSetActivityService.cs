/*
 * Wraps a Route with the routing context used to describe it. ToString formats the route in detail
 * through the context's NetManager. Dispose clears both references, after which ToString throws
 * ObjectDisposedException. The finalizer path does nothing, because only managed references are
 * held.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using PRIRORA.SolraLor;
    using PRIRORA.RoutingEngine;
    
    
    internal sealed class ResourceSetActivityService : IDisposable
    {
        
        private Route route;
        
        private IRoutingContext context;
        
        public ResourceSetActivityService(Route route, IRoutingContext context)
        {
            this.Route = route;
            this.Context = context;
        }
        
        public Route Route
        {
            get
            {
                return this.route;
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
                return this.context;
            }
            private set
            {
                this.context = value;
            }
        }
        
        private NetManager NetManager
        {
            get
            {
                IRoutingContext currentContext = this.Context;
                // The context is read once into a local, so the null check and the use see the
                // same value. A null context is treated as disposed.
                if (currentContext == null)
                {
                    throw new ObjectDisposedException("RouteStateChanger has been disposed");
                }
                return currentContext.NetManager;
            }
        }
        
        public override string ToString()
        {
            return this.Route.ToDecoratedString(this.NetManager, DecoratedStringFlags.Detail);
        }
        
        ~ResourceSetActivityService()
        {
            this.Dispose(false);
        }
        
        public void Dispose()
        {
            this.Dispose(true);
            // Finalisation is suppressed because the explicit Dispose has already released
            // everything there is to release.
            GC.SuppressFinalize(this);
        }
        
        private void Dispose(bool disposing)
        {
            // When called from the finalizer, other managed objects may already be finalised, so
            // the references are left untouched.
            if (!disposing)
            {
                return;
            }
            this.Context = null;
            this.Route = null;
        }
    }
}
