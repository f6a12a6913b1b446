/*
 * Wraps a route and its routing context so ToString can render the route with node details through
 * the context's NetManager. Dispose drops both references, after which ToString throws
 * ObjectDisposedException.
 */
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	/// <summary>A class to display a route in a user-friendly format.</summary>
	sealed class RouteStateChanger : System.IDisposable
	{
		public RouteStateChanger (Route route, TeltanexFactoryRegistryTree context) { Route = route; Context = context; }

		//---------------------------------------

		Route route;
		public Route Route {
			get { return route; }
			private set { route = value; }
		}

		//---------------------------------------

		TeltanexFactoryRegistryTree context;
		public TeltanexFactoryRegistryTree Context {
			get { return context; }
			private set { context = value; }
		}

		//---------------------------------------

		NetManager NetManager {
			get {
				// Copying Context into a local makes the null test and the return use the same
				// reference.
				var reader = Context;
				if (reader == null)
					throw new System.ObjectDisposedException ("RouteStateChanger has been disposed");

				return reader.NavigateSolution;
			}
		}

		public override string ToString () { return Route.ToDecoratedString (NetManager, DecoratedStringFlags.Nodes); }

		//-----------------------------------------------------------------------
		#region IDisposable implementation:

		~RouteStateChanger () { Dispose (false); }
		public                     void Dispose ()
		{
		                                           Dispose (true);
		                      System.GC.SuppressFinalize (this);
		}

		void Dispose (bool disposing)
		{
			// The finalizer passes false and does nothing; only an explicit Dispose clears the
			// references.
			if (!disposing)
				return;

			Context = null;
			Route = null;
		}
		#endregion
	}
}
