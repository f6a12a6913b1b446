/*
 * Event arguments carrying a route; each LoadPage read returns the result of DeepClone rather than
 * the stored instance.
 */
using System;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	public class NodeProviderServerLayout:EventArgs
	{
		readonly Route route;

		public NodeProviderServerLayout(Route route)
		{
			this.route=route;
		}

		public Route LoadPage
		{
			get
			{
				return (Route)this.route.DeepClone();
			}
		}
	}
}
