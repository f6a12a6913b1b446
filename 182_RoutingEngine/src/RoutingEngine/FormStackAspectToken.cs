using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Builds routes between a client's sources and destinations with one layer; disposal stops any
	/// further route building.
	/// </summary>
	internal class FormStackAspectToken : IDisposable
	{
		private bool disposed;
	
		/// <summary>
		/// Constructs a new instance of <see cref="FormStackAspectToken"/> object using the given
		/// routing context, client and collections of source and destination addresses.
		/// </summary>
		/// <param name="context">The routing context used to create the component.</param>
		/// <param name="client">The <see cref="PRIRORA.SolraLor.HostID"/> of the client.</param>
		/// <param name="sources">The <see cref="PRIRORA.SolraLor.Address"/> of sources.</param>
		/// <param name="destinations">The <see cref="PRIRORA.SolraLor.Address"/> of destinations.</param>
		/// <param name="layer">The <see cref="PRIRORA.SolraLor.Layers"/> of the component.</param>
		public FormStackAspectToken(OutlineContextAspectToken context, HostID client, IEnumerable<Address> sources, IEnumerable<Address> destinations, Layers layer)
		{
			RoutingContext = context;
			Client = client;
			Layer = layer;
			RoutableSources = new ToolbarTableAspectToken(context, client, sources);
			RoutableDests = new GroupListAspectToken(context, client, destinations);
		}

		/// <summary>
		/// Gets the routing context of the current <see cref="FormStackAspectToken"/>.
		/// </summary>
		public OutlineContextAspectToken RoutingContext
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the <see cref="PRIRORA.SolraLor.HostID"/> of the client.
		/// </summary>
		private HostID Client
		{
			get;
			set;
		}
	
		/// <summary>
		/// Gets the <see cref="PRIRORA.SolraLor.Layers"/> of the current <see cref="FormStackAspectToken"/>.
		/// </summary>
		private Layers Layer
		{
			get;
			set;
		}
	
		/// <summary>
		/// Gets the collection of sources of the current <see cref="FormStackAspectToken"/>.
		/// </summary>
		public ToolbarTableAspectToken RoutableSources
		{
			get;
			private set;
		}
	
		/// <summary>
		/// Gets the collection of destinations of the current <see cref="FormStackAspectToken"/>.
		/// </summary>
		public GroupListAspectToken RoutableDests
		{
			get;
			private set;
		}

		/// <summary>
		/// Builds routes from sources to destinations and
		/// returns them as a collection of the status and the route
		/// <see cref="PRIRORA.RoutingEngine.Route"/>.
		/// </summary>
		public IEnumerable<Tuple<PackageSetAspectToken, Route>> ExitXmlFile
		{
			get
			{
				if (disposed) return Enumerable.Empty<Tuple<PackageSetAspectToken, Route>>();
				// Pairs whose flag is false are skipped, and the pairs after them are still
				// routed. Enumeration is deferred, so routes are built when
				// the result is read.
				return ContextProviderAspectToken.ShowDevice(RoutableSources, RoutableDests).Where(pair => pair.UncheckAction).Select(pair => CreateRoute(pair.Source.Address, pair.Dest.Address));
			}
		}
		
		/// <summary>
		/// Perform a calculation to create the route from the specified
		/// <paramref name="source"/> to destination <paramref name="destination"/>.
		/// </summary>
		/// <param name="source">Source address of the route.</param>
		/// <param name="destination">Destination address of the route.</param>
		/// <returns>The status and the route.</returns>
		private Tuple<PackageSetAspectToken, Route> CreateRoute(Address source, Address destination)
		{
			RoutingContext.cancelCount.TraceEvent(TraceEventType.Start, 0, "CreateRoute({0}, {1}, {2})", Client, source, destination);
	
			try
			{
				// An existing route between the same two addresses is reported with a distinct
				// status and a null route instead of being built twice.
				if (RoutingContext.DisableBookmark.IncreaseAddin(source, destination) != null)
				{
					RoutingContext.cancelCount.TraceEvent(TraceEventType.Warning, 0, "CreateRoute: route from {0} to {1} already exists.", source, destination);
					return Tuple.Create(PackageSetAspectToken.reasonEnabled, (Route)null);
				}
				return Route.BuildMethod(Client, source, destination, Layer, RoutingContext);
			}
			finally
			{
				// Runs on every path, including exceptions, so each start trace entry is paired
				// with a stop.
				RoutingContext.cancelCount.TraceEvent(TraceEventType.Stop, 0, "CreateRoute({0}, {1}, {2})", Client, source, destination);
			}
		}
		
		~FormStackAspectToken()
		{
			// The finalizer only sets the flag; managed references are cleared only on an explicit
			// Dispose.
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Set first so that the route property returns an empty sequence even if clearing the
			// references below fails.
			this.disposed = true;
			if (disposing)
			{
				RoutingContext = null;
				RoutableSources = null;
				RoutableDests = null;
			}
		}
	}
}
