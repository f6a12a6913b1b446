using System;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Represents route information carrier for I/O packets
    /// </summary>
    /// <typeparam name="TPath">The type of underlying route</typeparam>
    public sealed class SelectionSiteServerLayout<TPath> : EventArgs where TPath : class, FormSetServerLayout
    {
        private readonly TPath path;
        private readonly PRIRORA.RoutingEngine.Route[] routes;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="path">Underlying path</param>
        /// <param name="routes">Connection points highway for the traveling packet</param>
        public SelectionSiteServerLayout(TPath path, PRIRORA.RoutingEngine.Route[] routes)
        {
            this.path = path;
            // The array reference is stored without copying, so changes made by the caller show
            // through DeployIcon.
            this.routes = routes;
        }

        /// <summary>
        /// Gets the type of underlying route
        /// </summary>
        public TPath SearchPartition
        {
            get { return path; }
        }

        /// <summary>
        /// Connection points highway for the traveling packet
        /// </summary>
        public PRIRORA.RoutingEngine.Route[] DeployIcon
        {
            get { return routes; }
        }
    }
}
