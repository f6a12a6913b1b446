/*
 * Builds candidate routes for one client from an AddressedRoutesSpecifier. The constructor
 * validates the specifier's sources and destinations for that client. Results then pairs the
 * validated sets into candidates and turns each one into a Result together with a created or
 * existing Route. After Dispose, Results yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	internal class RouteBuilder : DisposableObject
	{
		private readonly AddressedRoutesSpecifier specifier;

		private readonly NodeSetGroupAttribute signalResolver;

		private bool disposed;

		private IRoutingContext routingContext;

		private PluginSettingsGroupAttribute validatedSources;

		private SelectionTypeGroupAttribute validatedDestinations;

		public IRoutingContext RoutingContext
		{
			get
			{
				return routingContext;
			}
			private set
			{
				routingContext = value;
			}
		}

		public PluginSettingsGroupAttribute ValidatedSources
		{
			get
			{
				return validatedSources;
			}
			private set
			{
				validatedSources = value;
			}
		}

		public SelectionTypeGroupAttribute ValidatedDestinations
		{
			get
			{
				return validatedDestinations;
			}
			private set
			{
				validatedDestinations = value;
			}
		}

		public IEnumerable<Tuple<Result, Route>> Results
		{
			get
			{
				if (disposed)
				{
					return Enumerable.Empty<Tuple<Result, Route>>();
				}
				// Select is deferred, so BuildRoute runs only while the sequence is enumerated,
				// and it runs again on every enumeration, calling
				// Route.CheckDatabaseAndAttachConnection each time.
				return DeviceResolverGroupAttribute.RegisterReferenceAndClearServer(ValidatedSources, ValidatedDestinations).Select(BuildRoute);
			}
		}

		public RouteBuilder(IRoutingContext routingContext, AddressedRoutesSpecifier specifier)
		{
			PriroraAssert.Assert(routingContext != null);
			PriroraAssert.Assert(specifier != null);
			RoutingContext = routingContext;
			this.specifier = specifier;
			signalResolver = new NodeSetGroupAttribute(RoutingContext);
			HostID clientId = this.specifier.ClientId;
			// Each validator is disposed as soon as its validated set is built; only the sets are
			// kept.
			using (DockingPaneResolverGroupAttribute sourceValidator = new DockingPaneResolverGroupAttribute(routingContext, clientId))
			{
				ValidatedSources = new PluginSettingsGroupAttribute(sourceValidator, specifier.Sources);
			}
			using (MenuStreamGroupAttribute destinationValidator = new MenuStreamGroupAttribute(routingContext, clientId))
			{
				ValidatedDestinations = new SelectionTypeGroupAttribute(destinationValidator, specifier.Destinations);
			}
		}

		/// <summary>
		/// Checks a candidate in order: validity, a same-client duplicate, signal resolution, then
		/// route creation. The first failing check decides the Result and gives a null Route,
		/// except for a duplicate, which returns the existing route.
		/// </summary>
		private Tuple<Result, Route> BuildRoute(DeviceResolverGroupAttribute candidate)
		{
			PriroraAssert.Assert(candidate != null);
			// Start and Stop trace events bracket every call; Stop comes from finally, so early
			// returns and exceptions still log it.
			RoutingContext.Trace.TraceEvent(TraceEventType.Start, 0, $"BuildRoute({candidate})");
			try
			{
				if (!candidate.RemoveAssistantAndAttachConnection)
				{
					return Tuple.Create(Result.InvalidRoute, (Route)null);
				}
				Address source = candidate.Source.Address;
				Address destination = candidate.Dest.Address;
				Route existingRoute = RoutingContext.Routes.GetRoute(source, destination);
				if (existingRoute != null)
				{
					HostID existingClient = existingRoute.ClientID;
					// Only the same client's route counts as a duplicate; a route between the same
					// ends that another client owns falls through and is built.
					if (existingClient == specifier.ClientId)
					{
						RoutingContext.Trace.TraceEvent(TraceEventType.Warning, 0, $"BuildRoute: route from {source} to {destination} (client: {existingClient}) already exists.");
						return Tuple.Create(Result.DuplicateRoute, existingRoute);
					}
				}
				Signals signals;
				Result result = signalResolver.CloseToolboxAndAttachConnection(candidate, out signals);
				if (result != Result.Ok)
				{
					return Tuple.Create(result, (Route)null);
				}
				Route route = Route.CheckDatabaseAndAttachConnection(specifier.ClientId, source, destination, signals, specifier.Layer, RoutingContext);
				if (candidate.ChangeViewAndAttachConnection)
				{
					// Example: with Behaviour.Replace false the new route comes back with
					// RouteAlreadyExists, and with true it comes back with ReroutedExistingRoute.
					return Tuple.Create((!specifier.Behaviour.Replace) ? Result.RouteAlreadyExists : Result.ReroutedExistingRoute, route);
				}
				return Tuple.Create(Result.Ok, route);
			}
			finally
			{
				RoutingContext.Trace.TraceEvent(TraceEventType.Stop, 0, $"BuildRoute({candidate})");
			}
		}

		protected override void Dispose(bool canDisposeManagedResources)
		{
			try
			{
				// Set first so that Results returns an empty sequence from now on, even if the
				// cleanup below throws.
				disposed = true;
				if (canDisposeManagedResources)
				{
					signalResolver.Dispose();
					RoutingContext = null;
					ValidatedSources = null;
					ValidatedDestinations = null;
				}
			}
			finally
			{
				base.Dispose(canDisposeManagedResources);
			}
		}
	}
}
