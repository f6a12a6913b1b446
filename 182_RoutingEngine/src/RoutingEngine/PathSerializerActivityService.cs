/*
 * Runs a build-route command for one client. The constructor wraps the specifier's sources and
 * destinations in sets made with assigners tied to the client id, and FormatPackageAndClonePane
 * pairs those sets into requests and turns each into a result and route. A request is refused when
 * its client handler is gone, reported as a duplicate when the same client already owns a route
 * between the two addresses, and otherwise initialised by the client and then created. Disposal
 * empties the sequence and releases the context and sets.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Properties;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.RoutingEngine
{
	/// <summary>
	/// Class to perform the build route command
	/// </summary>
	internal class PathSerializerActivityService : DisposableObject
	{
		#region Fields

		readonly AddressedRoutesSpecifier specifier;
		readonly ActivityFactoryActivityService stubFactory;

		bool disposedValue;

		#endregion

		#region Constructors

		public PathSerializerActivityService(IRoutingContext context, AddressedRoutesSpecifier specifier)
		{
			PriroraAssert.Assert(context != null);
			PriroraAssert.Assert(specifier != null);

			RoutingContext = context;

			this.specifier = specifier;

			this.stubFactory = new ActivityFactoryActivityService(RoutingContext);

			// Handshake ids specified use these and hold on to them until the command is executed
			var clientId = this.specifier.ClientId;
			using (var idleAssigner = new EmulatorCollectionActivityService(context, clientId))
			{
				this.ValidatedSources = new PluginProviderActivityService(idleAssigner, specifier.Sources);
			}

			using (var stubAssigner = new PluginLayoutActivityService(context, clientId))
			{
				this.ValidatedDestinations = new VectorDesignerActivityService(stubAssigner, specifier.Destinations);
			}
		}
		#endregion

		#region Properties

		public IRoutingContext RoutingContext { get; private set; }

		public PluginProviderActivityService ValidatedSources { get; private set; }

		public VectorDesignerActivityService ValidatedDestinations { get; private set; }

		/// <summary>
		/// The disposed flag is checked when the property is read, but the build runs on each
		/// enumeration of the returned sequence, so enumerating it twice builds twice.
		/// </summary>
		public IEnumerable<Tuple<Result, Route>> FormatPackageAndClonePane => this.disposedValue ? Enumerable.Empty<Tuple<Result, Route>>() : StreamTokenActivityService.UpdateNodeAndClonePane(this.ValidatedSources, this.ValidatedDestinations).Select(GenerateMemoryAndClonePane);
		#endregion

		#region Private methods
		/// <summary>
		/// Turns one request into a result and route. The route is null on refusal or failed
		/// initialisation; after a build the result is Ok, or ExistingRouteReplacedByClone when the
		/// request replaces a route and the behaviour says Replace, or ExistingRouteReplaced when
		/// it replaces one without Replace.
		/// </summary>
		private Tuple<Result, Route> GenerateMemoryAndClonePane(StreamTokenActivityService request)
		{
			PriroraAssert.Assert(request != null);

			// Start and Stop events bracket each request; Stop sits in the finally block, so it is
			// written on early returns and exceptions too.
			this.RoutingContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Start, 0, $"BuildRoute({request})");

			try
			{
				if (!request.UpdateTreeNodeAndClonePane)
				{
					// Can't build route because client handler has become null
					// Client has probably terminated
					return Tuple.Create(Result.InvalidRoute, default(Route));
				}

				var source = request.Source.Address;
				var dest = request.Dest.Address;

				var existing = this.RoutingContext.Routes.GetRoute(source, dest);

				// A route owned by another client does not stop the build; only the caller's own
				// route counts as a duplicate and is returned as it is.
				if (existing != null)
				{
					// Is it one of my "ghost" routes
					var existingId = existing.ClientID;
					if (existingId == this.specifier.ClientId)
					{
						this.RoutingContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0,
							    $"BuildRoute: route from {source} to {dest} (client: {existingId}) already exists.");
						return Tuple.Create(Result.DuplicateRoute, existing);
					}
				}

				// Ask the client to initialize the route
				var initResult = this.stubFactory.PrintImageAndClonePane(request, out Signals initSpec);
				if (initResult != Result.Ok)
				{
					return Tuple.Create(initResult, default(Route));
				}

				// Now try to make the route
				var reserved = Route.ShowComponentAndClonePane(this.specifier.ClientId, source, dest, initSpec, this.specifier.Layer, this.RoutingContext);

				// Route results in new route being made
				return Tuple.Create(request.RemovePluginAndClonePane ? (Result)(this.specifier.Behaviour.Replace ? Result.ExistingRouteReplacedByClone : Result.ExistingRouteReplaced) : Result.Ok, reserved);
			}
			finally
			{
				this.RoutingContext.Trace.TraceEvent(System.Diagnostics.TraceEventType.Stop, 0, $"BuildRoute({request})");
			}
		}
		#endregion

		#region Overrides
		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				// The flag is set first, so the sequence is empty even if disposing the factory
				// throws; the base class is disposed in every case.
				this.disposedValue = true;
				if (canDisposeManagedResources)
				{
					this.stubFactory.Dispose();
					this.RoutingContext = null;
					this.ValidatedSources = null;
					this.ValidatedDestinations = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
		#endregion
	}
}
