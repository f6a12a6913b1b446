/*
 * Pairs a route with the routing context for display, and ToString renders the route decorated
 * through the context's NetManager. Dispose clears both references. After that, ToString throws
 * ObjectDisposedException through the NetManager property.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	internal sealed class RouteStateChanger : IDisposable
	{
		private Route route;

		private IRoutingContext context;

		public Route Route
		{
			get
			{
				return route;
			}
			private set
			{
				route = value;
			}
		}

		public IRoutingContext Context
		{
			get
			{
				return context;
			}
			private set
			{
				context = value;
			}
		}

		private NetManager NetManager
		{
			get
			{
				IRoutingContext currentContext = Context;
				if (currentContext == null)
				{
					throw new ObjectDisposedException("RouteStateChanger has been disposed");
				}
				return currentContext.NetManager;
			}
		}

		public RouteStateChanger(Route route, IRoutingContext context)
		{
			Route = route;
			Context = context;
		}

		public override string ToString()
		{
			return Route.ToDecoratedString(NetManager);
		}

		~RouteStateChanger()
		{
			// The finalizer path clears nothing, because Dispose(false) acts only when disposing.
			Dispose(disposing: false);
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			// Suppressing finalization skips the finalizer once the references are cleared.
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				Context = null;
				Route = null;
			}
		}
	}
}
