using System;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Event data that carries a route.
	/// </summary>
	public class ProjectStackAspectToken : EventArgs
	{
		/// <summary>
		/// Kept privately so handlers only ever receive copies and cannot change the route held by
		/// the event.
		/// </summary>
		private readonly PRIRORA.RoutingEngine.Route route;

		public ProjectStackAspectToken(PRIRORA.RoutingEngine.Route route)
		{
			this.route = route;
		}

		/// <summary>
		/// Gets a deep copy of the route.
		/// </summary>
		public PRIRORA.RoutingEngine.Route AttachFile
		{
			get
			{
				// A fresh clone is made on every read, so two reads return different objects.
				return (PRIRORA.RoutingEngine.Route)route.DeepClone();
			}
		}
	}
}
