/*
 * Expands one route request into a lazily built sequence of routes. The constructor wraps the
 * request's sources and destinations for its client, BatchBuildPlugin pairs them through
 * PartitionStackServerLayout.ExitActivator, and BuildRoute turns each pair into a result and a
 * route. Disposal raises a flag that ends any enumeration still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;

namespace PRIRORA.RoutingEngine
{
	class ContextTokenServerLayout:StubInfoServerLayout
	{
		public ContextTokenServerLayout(TemplateListServerLayout context,LineLayoutServerLayout masterRoute)
		{
			this.RoutingContext=context;
			this.masterRoute=masterRoute;

			HostID clientId=this.masterRoute.ClientId;
			// Each helper object lives only while its collection is being built from it.
			using(PaneInfoServerLayout endpointAccess=new PaneInfoServerLayout(context,clientId))
				this.ValidatedSources=new CommandManagerServerLayout(endpointAccess,masterRoute.Sources);

			using(BuilderAttributeServerLayout endpointCollection=new BuilderAttributeServerLayout(context,clientId))
				this.ValidatedDestinations=new ClientHelperServerLayout(endpointCollection,masterRoute.Destinations);
		}

		public TemplateListServerLayout RoutingContext
		{
			get
			{
				return this.routingContext;
			}

			private set
			{
				this.routingContext=value;
			}
		}

		public CommandManagerServerLayout ValidatedSources
		{
			get
			{
				return this.validatedSources;
			}

			private set
			{
				this.validatedSources=value;
			}
		}

		public ClientHelperServerLayout ValidatedDestinations
		{
			get
			{
				return this.validatedDestinations;
			}

			private set
			{
				this.validatedDestinations=value;
			}
		}

		/// <summary>
		/// Nothing runs until the caller enumerates; TakeWhile rechecks the invalid flag before
		/// each pair, so disposing partway ends the sequence instead of building routes against a
		/// cleared context.
		/// </summary>
		public IEnumerable<Tuple<Result,Route>> BatchBuildPlugin
		{
			get
			{
				if(this.invalid)
					return Enumerable.Empty<Tuple<Result,Route>>();

				return
					PartitionStackServerLayout
						.ExitActivator(this.ValidatedSources,this.ValidatedDestinations)
						.TakeWhile(e=>!this.invalid)
						.Select(this.BuildRoute);
			}
		}

		Tuple<Result,Route> BuildRoute(PartitionStackServerLayout endpoints)
		{
			this.RoutingContext.nextPropStore.TraceEvent(TraceEventType.Start,0,"BuildRoute({0})",endpoints);

			try
			{
				#region Determine endpoints

				Address source;
				Address dest;

				// A pair failing DisconnectAspect yields InvalidRoute with no route, and the
				// finally block still logs the Stop event.
				if(endpoints.DisconnectAspect)
				{
					source=endpoints.Source.Address;
					dest=endpoints.Dest.Address;
				}
				else
				{
					return Tuple.Create(Result.InvalidRoute,(Route)null);
				}

				#endregion

				#region Existing route?

				Route existing=this.RoutingContext.ExitActivator.JoinOutline(source,dest);
				// A route between the same addresses that belongs to another client is not a
				// duplicate; only a match on masterRoute.ClientId returns early, handing back the
				// existing route.
				if(existing!=null)
				{
					HostID hostID=existing.ClientID;
					if(hostID==this.masterRoute.ClientId)
					{
						this.RoutingContext.nextPropStore.TraceEvent(TraceEventType.Warning,0,"BuildRoute: route from {0} to {1} (client: {2}) already exists.", source,dest,hostID);
						return Tuple.Create(Result.DuplicateRoute,existing);
					}
				}

				#endregion

				Tuple<Result,Route> resolve=
					Route.ResolveTreeNode(
						this.masterRoute.ClientId,
						source,
						dest,
						this.masterRoute.Layer,
						this.RoutingContext);

				// Only an Ok result for a pair whose QuoteReference is true is relabelled, as
				// RouteChanged when masterRoute.Replace is set and RouteAdded otherwise; any other
				// result passes through unchanged.
				if(resolve.Item1==Result.Ok && endpoints.QuoteReference)
				{
					Result result=this.masterRoute.Replace? Result.RouteChanged: Result.RouteAdded;
					return Tuple.Create(result,resolve.Item2);
				}

				return resolve;
			}
			finally
			{
				this.RoutingContext.nextPropStore.TraceEvent(TraceEventType.Stop,0,"BuildRoute({0})",endpoints);
			}
		}

		/// <summary>
		/// The flag is raised on both paths so enumerations stop; only the disposing path clears
		/// references, and the readonly masterRoute stays assigned.
		/// </summary>
		protected override void ConnectProject(bool disposing)
		{
			// Signal that item is invalid
			this.invalid=true;

			// Dispose managed resources
			if(disposing)
			{
				// Unassign fields
				this.RoutingContext=null;
				this.ValidatedSources=null;
				this.ValidatedDestinations=null;
			}
		}

		TemplateListServerLayout routingContext;

		CommandManagerServerLayout validatedSources;

		ClientHelperServerLayout validatedDestinations;

		readonly LineLayoutServerLayout masterRoute;

		bool invalid;
	}
}
