/*
 * Carries a set of dropped routes and a display cause text; Routes returns a fresh copy of the
 * stored set on each read, so handlers cannot alter it.
 */
using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine;

namespace PRIRORA.DualDomainRouting
{
	public class DroppedRoutesEventArgs : EventArgs
	{
		private readonly HashSet<Route> routes;
		private readonly string displayFriendlyCauseDescription;

		public DroppedRoutesEventArgs( HashSet<Route> routes, string displayFriendlyCauseDescription )
		{
			this.routes = routes;
			this.displayFriendlyCauseDescription = displayFriendlyCauseDescription;
		}

		public HashSet<Route> Routes => new HashSet< Route >( routes );

	    public string DisplayFriendlyCauseDescription => displayFriendlyCauseDescription;
	}
}
