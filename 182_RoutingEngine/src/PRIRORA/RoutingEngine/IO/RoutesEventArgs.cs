using System;

namespace PRIRORA.RoutingEngine.IO
{
    /// <summary>
    /// The routes of a routable's domain, as a <see cref="DomainRoutesMonitor{TRoutable}"/>
    /// broadcasts them.
    /// </summary>
    public class RoutesEventArgs<TRoutable> : EventArgs where TRoutable : class, IRoutable
    {
        public RoutesEventArgs(TRoutable routable, Route[] routes)
        {
            Routable = routable;
            Routes = routes;
        }

        public TRoutable Routable { get; private set; }

        public Route[] Routes { get; private set; }
    }
}
