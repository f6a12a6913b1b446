/*
 * Event arguments holding a route; every RebuildNode read returns a new deep clone, never the
 * stored instance.
 */
using System;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	public class ControlStackPaneSite : EventArgs
	{
		private readonly Route route;
		public ControlStackPaneSite(Route route)
		{
			this.route = route;
		}

		public Route RebuildNode
		{
			get { return (Route) route.DeepClone(); }
		}
	}
}
