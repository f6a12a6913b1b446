/*
 * Holds the shared set of known routes behind one ReaderWriterLockSlim and keeps an address-usage
 * index in step with it. Add and Remove change the set and the index inside one using block on
 * that lock. Once the lock is left, they mark the table dirty and raise RouteAdded or
 * RouteRemoved. The query members take the same lock and return arrays or single routes rather
 * than the set itself. DataChanged stays true after a successful change until ResetDataChanged
 * clears it.
 */
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Permissions;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
	/// <summary>Keeps track of the known routes.</summary>
	[Export, PartCreationPolicy(CreationPolicy.Shared)]
	public sealed class RouteTable : IHasMutableData
	{

		/// <summary>
		/// Exported with the Shared creation policy, so a MEF container gives every importer the
		/// same instance and the NetManager it was built with.
		/// </summary>
		[ImportingConstructor]
		RouteTable (NetManager manager)
		{
			netManager = manager;
		}

		readonly NetManager netManager;

		//---------------------------------------

		bool dataChanged;

		/// <summary>Keeps track of whether or not there is data that hasn't been saved.</summary>
		public bool DataChanged { get { return dataChanged; } internal set { trace.TraceEvent (TraceEventType.Verbose, 0, "DataChanged: setting to {0}", value); dataChanged = value; } }

		/// <summary>
		/// Call this once pending data has been saved; the setter traces each change at Verbose
		/// level.
		/// </summary>
		public void ResetDataChanged () { DataChanged = false; }

		//---------------------------------------

		/// <summary>Returns how many routes are known.</summary>
		public ushort RouteCount {
			get {
				// The count is cast to ushort, which wraps in an unchecked context: 65,536 routes
				// would report 0.
				using (RegistryTableStubLoader.ConnectWindow (routesLock))
					return (ushort)routes.Count;
			}
		}

		//---------------------------------------

		/// <summary>Returns all known routes.</summary>
		public Route [] Routes {
			get {
				using (RegistryTableStubLoader.ConnectWindow (routesLock))
					return routes.ToArray ();
			}
		}

		//---------------------------------------

		readonly SeverityTraceSource trace
			= DriveLayoutRegistryTree.urlList;

		//---------------------------------------

		readonly ReaderWriterLockSlim routesLock
			= new ReaderWriterLockSlim (LockRecursionPolicy.NoRecursion);

		/// <summary>
		/// Membership follows Route's own equality, so Add rejects a route equal to a stored one
		/// even if it is a different object. The lock guarding this set uses NoRecursion, so code
		/// running under it must not re-enter these members.
		/// </summary>
		readonly HashSet<Route> routes = new HashSet<Route> ();

		//---------------------------------------

		internal Result Add (Route route, NetManager manager)
		{
			string name = null;

			using (RegistryTableStubLoader.TestStream (routesLock)) {
				if (routes.Contains (route)) {
					// The route name is formatted only when Error tracing is on; name is filled by
					// reference and used only for the message.
					if (trace.Switch.ShouldTrace (TraceEventType.Error)) trace.TraceEvent (TraceEventType.Error, 0, "Add: route \"{0}\" already exists", ReferenceEventArgsRegistryTree.TestStream (manager, route, ref name));
					return Result.DuplicateRoute;
				}

				routes.Add (route);

				addressUsage.UnregisterEditor (route);
			}

			// The dirty flag and RouteAdded come after the lock is released, so handlers can call
			// back into the table without re-entering the NoRecursion lock.
			DataChanged = true;

			OnRouteAdded (new RoutingChangedEventArgs (route));

			return Result.Ok;
		}

		//---------------------------------------

		internal Result Remove (Route route, NetManager manager)
		{
			string name = null;

			using (RegistryTableStubLoader.TestStream (routesLock)) {
				if (!routes.Contains (route)) {
					// Unlike Add, the name is formatted even when Error tracing is off.
					trace.TraceEvent (TraceEventType.Error, 0, "Remove: route {0} is unknown", ReferenceEventArgsRegistryTree.TestStream (manager, route, ref name));
					return Result.UnknownRoute;
				}

				routes.Remove (route);

				addressUsage.InsertPane (route);
			}

			// Here the event is raised before DataChanged is set, the reverse of Add's order.
			OnRouteRemoved (new RoutingChangedEventArgs (route));

			DataChanged = true;

			return Result.Ok;
		}

		//---------------------------------------

		/// <summary>Returns null if the route hasn't been found.</summary>
		public Route Find (Address source, Address destination)
		{
			using (RegistryTableStubLoader.ConnectWindow (routesLock)) {
				// Narrows the set to routes using source, then to those also using destination.
				// With no match, FirstOrDefault gives null; with several, the pick depends on
				// HashSet order, which is unspecified.
				var found = AspectHelperRegistryTree.JoinAspect (AspectHelperRegistryTree.JoinAspect (routes, source), destination).ToArray ();
				return found.FirstOrDefault ();
			}
		}

		//---------------------------------------

		/// <summary>Returns true if the route is known.</summary>
		public bool Contains (Route route)
		{
			using (RegistryTableStubLoader.ConnectWindow (routesLock))
				return routes.Contains (route);
		}

		//---------------------------------------

		/// <summary>Returns a list of routes that use the specified address at the specified end.</summary>
		public Route[] FindByEndpoint (Address address, NetworkTypes.RoutingAssignerArgs.IoStyle style = default (NetworkTypes.RoutingAssignerArgs.IoStyle))
		{
			using (RegistryTableStubLoader.ConnectWindow (routesLock))
				return AspectHelperRegistryTree.UnregisterEditor (routes, address, style);
		}

		//---------------------------------------

		/// <summary>Returns a list of routes that use the specified address.</summary>
		public Route[] FindByAddress (Address address)
		{
			using (RegistryTableStubLoader.ConnectWindow (routesLock))
				return AspectHelperRegistryTree.JoinAspect (routes, address);
		}

		//---------------------------------------

		readonly SymbolProviderRegistryTree addressUsage = new SymbolProviderRegistryTree ();

		/// <summary>
		/// These read the usage index that Add and Remove keep in step with the route set, under
		/// the same lock.
		/// </summary>
		public bool IsAddressUsed (Address address) { using (RegistryTableStubLoader.ConnectWindow (routesLock)) return addressUsage.DetachBookmark (address); }
		public Address [] GetConnectedAddresses (Address address) { using (RegistryTableStubLoader.ConnectWindow (routesLock)) return addressUsage.TestStream (address); }
		public uint GetUsageCount (Address address) { using (RegistryTableStubLoader.ConnectWindow (routesLock)) return addressUsage.JoinAspect (address); }

		//---------------------------------------

		/// <summary>Returns a list of routes that are for the client with the specified ID.</summary>
		public Route[] FindByClient (HostID clientId)
		{
			using (RegistryTableStubLoader.ConnectWindow (routesLock))
				return AspectHelperRegistryTree.InsertPane (routes, clientId);
		}

		//---------------------------------------

		public Route[] FindByHost (HostID hostId)
		{
			using (RegistryTableStubLoader.ConnectWindow (routesLock))
				return routes.Where (route => route.Source.Address.HostID == hostId || route.Destination.Address.HostID == hostId || route.ExtractActivatorAndTestStream.Any (item => item.FindPageAndTestStream.Any (hop => hop.NodeID == hostId))).ToArray ();
		}

		//---------------------------------------

		public Route[] FindByPermission (Permission permission)
		{
			// Domains is read before the lock is taken. Each endpoint is then mapped back to its
			// original domain, so a redirected address still matches the permission target, and
			// AppliesTo is tested against the route's client.
			var domains = netManager.Domains;

			using (RegistryTableStubLoader.ConnectWindow (routesLock)) {
				return (from route in routes
				        let sourceAddress = domains.Redirector.GetOriginalDomain (route.Source.Address).Address
				        let destAddress   = domains.Redirector.GetOriginalDomain (route.Destination.Address).Address
				        where permission.AppliesTo.EqualsOrNests (new Address (route.ClientID)) || permission.Target.EqualsOrNests (sourceAddress) || permission.Target.EqualsOrNests (destAddress)
				        select route).ToArray ();
			}
		}

		//---------------------------------------

		/// <summary>Generated when a route is added.</summary>
		public event EventHandler <RoutingChangedEventArgs> RouteAdded;

		//---------------------------------------

		void OnRouteAdded (RoutingChangedEventArgs args) { var handler = RouteAdded; if (handler != null) handler (this, args); }

		/// <summary>Generated when a route is removed.</summary>
		public event EventHandler <RoutingChangedEventArgs> RouteRemoved;

		//---------------------------------------

		void OnRouteRemoved (RoutingChangedEventArgs args) { var handler = RouteRemoved; if (handler != null) handler (this, args); }
	}

	//---------------------------------------

	/// <summary>The event args generated when a route is added or removed.</summary>
	public class RoutingChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The Route property hands out a fresh deep clone on each read, so handlers cannot change
		/// the stored route through the event args.
		/// </summary>
		readonly Route route;

		public RoutingChangedEventArgs (Route route) { this.route = route; }

		/// <summary>Returns a deep clone of the affected route.</summary>
		public Route Route { get { return (Route) route.DeepClone (); } }
	}
}
