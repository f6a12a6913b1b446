/*
 * A shared export that captures the local host id from the routing context's NetManager once, at
 * construction, and exposes the context, the hosts resolver and that id. ListProcess keeps only
 * routes whose ClientID equals the local id; the filter is deferred, so it runs again each time
 * the result is enumerated.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class XmlFileCollectionMemoryResolver
	{
		private readonly IRoutingContext context;
		private readonly HostsResolver hostsResolver;
		private readonly HostID localId;

		[ImportingConstructor]
		private XmlFileCollectionMemoryResolver(IRoutingContext context, HostsResolver hostsResolver)
		{
			this.context = context;
			this.hostsResolver = hostsResolver;
			localId = this.context.NetManager.LocalId;
		}

		public HostID CopyResource
		{
			get { return localId; }
		}

		public HostsResolver CheckPath
		{
			get { return hostsResolver; }
		}

		public IRoutingContext ExtractComponent
		{
			get { return context; }
		}

		public IEnumerable<Route> ListProcess(IEnumerable<Route> routes)
		{
			return routes.Where(IsLocalClient);
		}

		private bool IsLocalClient(Route route)
		{
			return route.ClientID.Equals(localId);
		}
	}
}
