/*
 * Keeps a shared set of routes, one instance per MEF container, behind a reader-writer lock.
 * Mutating calls take the lock through LoadPage, check membership and change the set in one locked
 * step, then raise DataChanged outside the lock; callers clear the flag with ResetDataChanged.
 * Every query goes through EnablePane and returns an array built while the lock is held, so
 * callers get a snapshot and never enumerate the live set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public sealed class VectorProviderServerLayout : IHasMutableData
	{
		/// <summary>
		/// Private constructor called by MEF, which supplies the NetManager that SelectDockingPane
		/// reads domains from.
		/// </summary>
		[ImportingConstructor]
		VectorProviderServerLayout(NetManager netManager)
		{
			this.netManager = netManager;
		}

		public bool DataChanged
		{
			get
			{
				return this.dataChanged;
			}
			// Every assignment is traced at Verbose, including the reset to false.
			internal set
			{
				this.trace.TraceEvent(TraceEventType.Verbose,0,"DataChanged: setting to {0}",value);
				this.dataChanged = value;
			}
		}

		public void ResetDataChanged()
		{
			this.DataChanged=false;
		}

		public ushort ReplaceEditor
		{
			get
			{
				ushort RETURN_VALUE;
				using (this.routesLock.EnablePane())
				{
					RETURN_VALUE=(ushort)this.routes.Count;
				}
				return RETURN_VALUE;
			}
		}

		public Route[] SearchStub
		{
			get
			{
				Route[] RETURN_VALUE;
				using (this.routesLock.EnablePane())
				{
					RETURN_VALUE=this.routes.ToArray();
				}
				return RETURN_VALUE;
			}
		}

		/// <summary>
		/// Adds the route when it is absent; a route already in the set returns DuplicateRoute and
		/// leaves DataChanged unchanged.
		/// </summary>
		internal Result UnregisterClient(Route route, NetManager netManager)
		{
			string reason=null;

			using (this.routesLock.LoadPage())
			{
				if (this.routes.Contains(route))
				{
					// The ShouldTrace guard skips building the decorated route text when Error
					// tracing is off.
					if (this.trace.Switch.ShouldTrace(TraceEventType.Error))
						this.trace.TraceEvent(TraceEventType.Error,0,"Add: route \"{0}\" already exists", FormConverterServerLayout.LoadPage(netManager,route,ref reason));
					return Result.DuplicateRoute;
				}

				this.routes.Add(route);
			}

			this.DataChanged=true;

			return Result.Ok;
		}

		internal Result SplitComponent(Route route, NetManager netManager)
		{
			string reason=null;

			using (this.routesLock.LoadPage())
			{
				// Removing an absent route returns UnknownRoute and is always traced, unlike the
				// duplicate check above.
				if (!this.routes.Contains(route))
				{
					this.trace.TraceEvent(TraceEventType.Error,0,"Remove: route {0} is unknown",FormConverterServerLayout.LoadPage(netManager,route,ref reason));
					return Result.UnknownRoute;
				}

				this.routes.Remove(route);
			}

			this.DataChanged=true;

			return Result.Ok;
		}

		/// <summary>
		/// Narrows the set by source, then by dest; returns null when nothing matches, and any one
		/// of several matches, since HashSet enumeration has no defined order.
		/// </summary>
		public Route JoinOutline(Address source,Address dest)
		{
			using (this.routesLock.EnablePane())
			{
				Route[] routes=
					this.routes
						.DisconnectAspect(source)
						.DisconnectAspect(dest)
						.ToArray();

				return routes.FirstOrDefault();
			}
		}

		public bool EnableServer(Route route)
		{
			using (this.routesLock.EnablePane())
			{
				return this.routes.Contains(route);
			}
		}

		public Route[] DetachSelection(Address route,NetworkTypes.RoutingAssignerArgs.IoStyle filter=default(NetworkTypes.RoutingAssignerArgs.IoStyle))
		{
			// Calling ToArray inside the using block matters: returning the lazy query would
			// enumerate the set after the lock is released.
			using (this.routesLock.EnablePane())
				return
					this.routes
						.QuoteReference(route,filter)
						.ToArray();
		}

		public Route[] ResolveImage(Address route)
		{
			using (this.routesLock.EnablePane())
				return
					this.routes
						.DisconnectAspect(route)
						.ToArray();
		}

		public AuthenticatedAddress[] UncheckAddin(Address node)
		{
			using (this.routesLock.EnablePane())
				return
					this.routes
						.GenerateDockingPane(node)
						.ToArray();
		}

		public Route[] JoinTeltanex(HostID hostID)
		{
			using(this.routesLock.EnablePane())
				return
					this.routes
						.UncheckMethod(hostID)
						.ToArray();
		}

		/// <summary>
		/// A route qualifies if filter.AppliesTo nests its client's address, or filter.Target nests
		/// the original domain address of its source or its destination, both resolved through the
		/// domain redirector.
		/// </summary>
		public Route[] SelectDockingPane(Permission filter)
		{
			DomainsManager domains=this.netManager.Domains;

			using(this.routesLock.EnablePane())
				return
					this.routes
						.Select(
							route=>new
							       {
								       route,
								       sourceAddress=domains.Redirector.GetOriginalDomain(route.Source.Address).Address
							       })
						.Select(arg=>new
						            {
							            arg.route,
							            arg.sourceAddress,
							            destAddress=domains.Redirector.GetOriginalDomain(arg.route.Destination.Address).Address
						            })
						.Where(arg=>filter.AppliesTo.EqualsOrNests(new Address(arg.route.ClientID)) || filter.Target.EqualsOrNests(arg.sourceAddress) || filter.Target.EqualsOrNests(arg.destAddress))
						.Select(arg=>arg.route)
						.ToArray();
		}

		[SuppressMessage("ReSharper","RedundantNameQualifier")]
		readonly SeverityTraceSource trace=PackageStreamServerLayout.nextPropStore;

		bool dataChanged;

		[SuppressMessage("ReSharper","RedundantNameQualifier")]
		readonly HashSet<Route> routes=new System.Collections.Generic.HashSet<Route>();
		[SuppressMessage("ReSharper","RedundantNameQualifier")]
		readonly ReaderWriterLockSlim routesLock=new System.Threading.ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

		readonly NetManager netManager;
	}
}
