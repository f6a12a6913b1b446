/*
 * Holds one shared, composition-created bundle of the streaming context, the hosts resolver and
 * the local host ID. It also filters route sequences down to routes whose client is the local
 * host. The local ID is read from the context once, in the constructor, and every filter call
 * compares against that cached value.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using System;
using PRIRORA.SolraLor.Snapshotting;

// ReSharper disable once CheckNamespace
namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Shared creation means the MEF container hands every importer the same instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class DomainFactoryRegistryTree
    {
        private readonly TeltanexFactoryRegistryTree factory;
        private readonly HostsResolver hostsResolver;
        private readonly PRIRORA.SolraLor.HostID localHostId;

        [ImportingConstructor]
        private DomainFactoryRegistryTree(
            TeltanexFactoryRegistryTree factory, HostsResolver hostsResolver)
        {
            this.factory = factory;
            this.hostsResolver = hostsResolver;
            localHostId = this.factory.NavigateSolution.LocalID;
        }

        public PRIRORA.SolraLor.HostID JoinAspect
        {
            get { return localHostId; }
        }

        public HostsResolver UnregisterEditor
        {
            get { return hostsResolver; }
        }

        public TeltanexFactoryRegistryTree InsertPane
        {
            get { return factory; }
        }

        /// <summary>
        /// Lazy: routes is enumerated only when the result is, and it is filtered again on each
        /// enumeration.
        /// </summary>
        public IEnumerable<PRIRORA.RoutingEngine.Route> LoadControl(
            IEnumerable<PRIRORA.RoutingEngine.Route> routes)
        {
            return routes.Where(IsLocalRoute);
        }

        private bool IsLocalRoute(PRIRORA.RoutingEngine.Route route)
        {
            return route.ClientID.Equals(localHostId);
        }
    }
}
