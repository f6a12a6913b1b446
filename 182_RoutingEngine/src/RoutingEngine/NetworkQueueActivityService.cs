/*
 * Shared MEF part that exposes the routing context, the hosts resolver and the local host ID. It
 * also filters routes down to those whose client ID equals that local ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.RoutingEngine;


namespace PRIRORA.RoutingEngine
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	internal sealed class NetworkQueueActivityService
	{
		private readonly IRoutingContext context;
		private readonly HostsResolver hostsResolver;
		private readonly HostID localId;



		[ImportingConstructor]
		private NetworkQueueActivityService(IRoutingContext context, HostsResolver hostsResolver)
		{
			this.context = context;
			this.hostsResolver = hostsResolver;
			// The local ID is read once here and then used by every call to QuoteOptions.
			localId = this.context.NetManager.LocalId;
		}

		public HostID LoadActivity => localId;
		public HostsResolver IncreaseAction => hostsResolver;
		public IRoutingContext CloseStub => context;


		public IEnumerable<Route> QuoteOptions(IEnumerable<Route> routes)
		{
			// The filter is lazy and runs only when the result is enumerated.
			return routes.Where(IsOwnedLocally);
		}

		private bool IsOwnedLocally(Route route)
		{
			return route.ClientID.Equals(localId);
		}
	}
}
