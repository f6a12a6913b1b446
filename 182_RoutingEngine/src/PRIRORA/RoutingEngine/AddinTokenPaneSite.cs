namespace PRIRORA.RoutingEngine {
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Globalization;
	using System.Linq;
	using PRIRORA.SolraLor;
	using PRIRORA.NetworkTypes;

	/// <summary>A group of per-node routing objects that are maintained by a single central routing engine.</summary>
	public sealed class AddinTokenPaneSite {
		/// <summary>A private lock object for synchronization</summary>
		private readonly object childHandler = new Object ();

		/// <summary>A central routing engine.</summary>
		private readonly TeltanexAttributePaneSite sessionPosition;

		/// <summary>Initializes a new RouterGroup instance that uses the specified central router.</summary>
		/// <param name="childHandler">The TeltanexAttributePaneSite that populates all routers.</param>
		internal AddinTokenPaneSite(TeltanexAttributePaneSite childHandler) {
			sessionPosition = childHandler;
		}

		/// <summary>Event that is raised when a route has been made by this group.</summary>
		public event EventHandler<ControlStackPaneSite> idInstance;
		/// <summary>Event that is raised when a route has been removed by this group.</summary>
		public event EventHandler<ControlStackPaneSite> userDataAvailable;

		/// <summary>Creates routes between the specified domains.</summary>
		/// <param name="childHandler">The section of source domains that are to be linked, e.g. name.Split('.')</param>
		/// <param name="sessionPosition">The section of destination domains that are to be linked, e.g. name.Split('.')</param>
		/// <param name="idInstance">The client for whom to make the route, e.g. a coupling endpoint name, or null for this host.</param>
		/// <param name="userDataAvailable">Layer(s) over which relaying is to be performed.</param>
		/// <returns>Zero or more status token values indicating what occurred with each route.</returns>
		/// <remarks>Each route type has a unique identifier token assigned; specifically, <see cref="P:Route.Layers"/>.</remarks>
		/// <exception cref="System.ApplicationException">The attempt could not be completed due to an internal error.</exception>
		public SymbolFactoryPaneSite[] ChangeMethod(IEnumerable<String> childHandler, IEnumerable<String> sessionPosition, String idInstance = null, Layers userDataAvailable = Layers.Application) {
			// The Start and Stop traces pair up through the finally block, including on the early
			// returns and the wrapped exception.
			CloseConfig.TraceEvent(TraceEventType.Start, 0, "MakeRoutes for client '{0}'", idInstance ?? "local host");

			try {
				// Both inputs are read into arrays once, so each is enumerated a single time and
				// the same names can be reused in the error message.
				var sourceNames = childHandler.ToArray();
				var destinationNames = sessionPosition.ToArray();
				HostID client;

				if (idInstance == null) {
					client = this.sessionPosition.ChangeProject;
					CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "MakeRoutes: implicitly using local host {0} as routing client", client);
				} else {
					// A name that does not resolve to a host gives a single default result, with
					// no route attempted.
					client = AttachContext.Resolve(idInstance, SolraLor.Address.FullyMasked).HostID;
					if (!client.IsSet) {
						CloseConfig.TraceEvent(TraceEventType.Error, 0, "MakeRoutes: unknown client {0}", idInstance);
						return new[] { default(SymbolFactoryPaneSite) };
					}
				}

				var sources = new List<SolraLor.Address>();
				foreach (var name in sourceNames) {
					try {
						var address = AttachContext.Resolve(new DomainName(name));
						// A name that only resolves to something coarser than a domain is refused.
						// The first bad source stops the whole call, so no routes are made at all.
						if (address.QualifiedTo < SolraLor.Qualification.Domain) {
							CloseConfig.TraceEvent(TraceEventType.Error, 0, "MakeRoutes: unknown source domain '{0}'", name);
							// Bad or unknown sources and destinations each give a single-element
							// result: idInstance for sources, userDataAvailable for destinations.
							return new[] { SymbolFactoryPaneSite.idInstance };
						}
						CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "MakeRoutes: got '{0}' for '{1}", address, name);
						sources.Add(address);
					} catch (FormatException) {
						CloseConfig.TraceEvent(TraceEventType.Error, 0, "MakeRoutes: misformatted source domain '{0}'", name);
						return new[] { SymbolFactoryPaneSite.idInstance };
					}
				}

				var destinations = new List<SolraLor.Address>();
				foreach (var name in destinationNames) {
					try {
						var address = AttachContext.Resolve(new DomainName(name));
						if (address.QualifiedTo < SolraLor.Qualification.Domain) {
							CloseConfig.TraceEvent(TraceEventType.Error, 0, "MakeRoutes: unknown destination domain '{0}'", name);
							return new[] { SymbolFactoryPaneSite.userDataAvailable };
						}
						CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "MakeRoutes: got '{0}' for '{1}", address, name);
						destinations.Add(address);
					} catch (FormatException) {
						CloseConfig.TraceEvent(TraceEventType.Error, 0, "MakeRoutes: misformatted destination domain '{0}'", name);
						return new[] { SymbolFactoryPaneSite.userDataAvailable };
					}
				}

				try {
					// An ArgumentException from route creation is wrapped in an
					// ApplicationException that lists every source and destination name and the
					// client. Other exception types pass through unchanged.
					return CleanTextFile(client, sources, destinations, userDataAvailable);
				} catch (ArgumentException ex) {
					var sourceList = Utils.PaneTokenPaneSite.DetachMenu(sourceNames, false);
					var destinationList = Utils.PaneTokenPaneSite.DetachMenu(destinationNames, false);
					throw new ApplicationException(String.Format("Failed to make route(s) between [{0}] and [{1}] for \"{2}\"", sourceList, destinationList, idInstance), ex);
				}
			} finally {
				CloseConfig.TraceEvent(TraceEventType.Stop, 0, "MakeRoutes for client '{0}'", idInstance ?? "local host");
			}
		}
		/// <summary>Creates routes between the specified domains.</summary>
		/// <param name="childHandler">The section of source domains that are to be linked, e.g. name.Split('.')</param>
		/// <param name="sessionPosition">The section of destination domains that are to be linked, e.g. name.Split('.')</param>
		/// <param name="idInstance">The host of the client for whom to make the route, e.g. a coupling endpoint, or invalid to denote this host.</param>
		/// <param name="userDataAvailable">Layer(s) over which relaying is to be performed.</param>
		/// <returns>Zero or more status token values indicating what occurred with each route.</returns>
		/// <remarks>Each route type has a unique identifier token assigned; specifically, <see cref="P:Route.Layers"/>.</remarks>
		/// <exception cref="System.ArgumentNullException">childHandler and/or sessionPosition is a null reference.</exception>
		public SymbolFactoryPaneSite[] ChangeMethod(IEnumerable<SolraLor.Address> childHandler, IEnumerable<SolraLor.Address> sessionPosition, HostID idInstance = default(HostID), Layers userDataAvailable = Layers.Application) {
			// Checking the switch first means the client string is only formatted when tracing
			// will record it.
			if (CloseConfig.Switch.ShouldTrace(TraceEventType.Start)) {
				var client = idInstance.IsSet ? String.Format(CultureInfo.CurrentCulture, "host {0}", idInstance) : "local host";
				CloseConfig.TraceEvent(TraceEventType.Start, 0, "MakeRoutes for client '{0}'", client);
			}

			try {
				var rootByConn = new ControlScopePaneSite { childHandler = AttachContext.Domains };
				var makeSources = childHandler.ToArray();
				var removeSources = sessionPosition.ToArray();

				// A HostID that is not set stands for this host. A set HostID must belong to a
				// known domain; otherwise a single default result is returned.
				if (!idInstance.IsSet) {
					idInstance = this.sessionPosition.ChangeProject;
					CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "MakeRoutes: implicitly using local host {0} as routing client.", idInstance);
				} else if (rootByConn.childHandler.GetDomain(new Address(idInstance)) == null) {
					return new[] { default(SymbolFactoryPaneSite) };
				} else
					CloseConfig.TraceEvent(TraceEventType.Verbose, 0, "MakeRoutes: verified routing client {0}.", idInstance);

				// ensure that all domains exists

				var missingMakeSources = makeSources.Where(rootByConn.RebuildNode).ToArray();
				if (missingMakeSources.Any()) {
					DisableNode("MakeRoutes", "sources", missingMakeSources);
					return missingMakeSources.Select(FreeNode).ToArray();
				}

				var missingRemoveSources = removeSources.Where(rootByConn.DetachMenu).ToArray();
				if (missingRemoveSources.Any()) {
					DisableNode("MakeRoutes", "dests", missingRemoveSources);
					return missingRemoveSources.Select(FormatIcon).ToArray();
				}

				return CleanTextFile(idInstance, makeSources, removeSources, userDataAvailable);

			} finally {
				if (CloseConfig.Switch.ShouldTrace(TraceEventType.Stop)) {
					// idInstance may have been replaced by the local host above, so the Stop trace
					// can name a different client than the Start trace.
					var client = idInstance.IsSet ? String.Format(CultureInfo.CurrentCulture, "host {0}", idInstance) : "local host";
					CloseConfig.TraceEvent(TraceEventType.Stop, 0, "MakeRoutes for client '{0}'", client);
				}
			}
		}
		/// <summary>Re-creates the routes of the original domain for the target domain.</summary>
		/// <param name="childHandler">The original domain whose routes are copied.</param>
		/// <param name="sessionPosition">The target domain that receives the copied routes.</param>
		/// <param name="idInstance">The host of the client for whom to make the routes, e.g. a coupling endpoint, or invalid to denote this host.</param>
		/// <returns>Zero or more status token values indicating what occurred with each route.</returns>
		public SymbolFactoryPaneSite[] FindDockingPane(SolraLor.Address childHandler, SolraLor.Address sessionPosition, HostID idInstance = default(HostID)) {
			var state = new ConfigManagerPaneSite {
				idInstance = childHandler,
				userDataAvailable = sessionPosition,
				sessionPosition = this
			};

			// The original and target must be qualified to the same level, because each matched
			// address is superimposed onto the target.
			if (childHandler.QualifiedTo != sessionPosition.QualifiedTo)
				throw new ArgumentException("Original and target domain addresses are incompatible");

			// check client
			if (idInstance.IsSet) {
				if (AttachContext.Domains.GetDomain(new SolraLor.Address(idInstance)) == null) {
					return new[] { default(SymbolFactoryPaneSite) };
				}
				state.childHandler = idInstance;
			} else state.childHandler = this.sessionPosition.ChangeProject;

			// get all routes of the original domain
			var allRoutes = this.sessionPosition.SortDockingPane.OrderTemplate(childHandler, NetworkTypes.RoutingAssignerArgs.IoStyle.Content);

			// Routes are grouped by layer so that each group is recreated over its own layer. The
			// results of all groups are joined into one array.
			return allRoutes.GroupBy(ChangeNetwork).SelectMany(state.OrderDisk).ToArray();
		}
		/// <summary>Removes all routes from the components of one domain to the components of another.</summary>
		/// <param name="childHandler">The source domain.</param>
		/// <param name="sessionPosition">The destination domain.</param>
		/// <returns>The result for each route that was removed, or failed to be removed.</returns>
		public SymbolFactoryPaneSite[] Exit(SolraLor.Address childHandler, SolraLor.Address sessionPosition) {
			// collect all matching routes
			var routes = new VectorPaneSite {
				userDataAvailable = this,
				childHandler = CleanTeltanex
			};
			// Source and destination components are gathered before the routes are looked up, and
			// the lookup runs later inside the removal lock.
			Func<SolraLor.Address, SolraLor.Domains.Component[]> getComponents = routes.DisconnectServer;
			routes.sessionPosition = getComponents(childHandler);
			routes.idInstance = getComponents(sessionPosition);

			return DisconnectBookmark(routes.AttachContext);
		}

		#region Remove Route Overloads

		/// <summary>Removes a route from the routing table(s), if it exists.</summary>
		/// <param name="childHandler">The route to remove.</param>
		/// <returns>Indication of whether the specified route existed in the table.</returns>
		/// <remarks>This method temporarily locks the table to ensure that a single unique response is given.</remarks>
		public SymbolFactoryPaneSite ToggleConnection(Route childHandler) {
			// One lock guards every add and remove in this group, so a route's existence check,
			// its removal and the removed event form one step that no other thread can split.
			lock (this.childHandler) {
				if (!sessionPosition.SortDockingPane.ResolveAction(childHandler))
					return SymbolFactoryPaneSite.containerInstance;

				var result = ProcessServicePaneSite.OrderDisk(sessionPosition, childHandler);
				if (result != SymbolFactoryPaneSite.currentOptions)
					return result;

				// The event receives a deep copy, so handlers never hold the route object that the
				// caller passed in.
				DisableBookmark(new ControlStackPaneSite((Route)childHandler.DeepClone()));
				return SymbolFactoryPaneSite.currentOptions;
			}
		}
		/// <summary>Removes all routes that are associated with the specified client.</summary>
		/// <param name="childHandler">The peer of the coupling endpoint which requested the completed or canceled connection.</param>
		/// <returns>The result for each route that was associated with the specified client.</returns>
		public SymbolFactoryPaneSite[] UncheckAddin(HostID childHandler) {
			return DisconnectBookmark(new AspectHelperPaneSite { childHandler = this, sessionPosition = childHandler }.DetachMenu);
		}
		/// <summary>Removes all routes of the specified domain.</summary>
		/// <param name="childHandler">The source or destination address for which to remove route(s).</param>
		/// <returns>The result for each route that matched the route mask.</returns>
		public SymbolFactoryPaneSite[] IncreasePane(SolraLor.Address childHandler) {
			return DisconnectBookmark(new PathListPaneSite { childHandler = this, sessionPosition = childHandler }.DetachMenu);
		}
		/// <summary>Removes routes returned by the specified anonymous delegate.</summary>
		/// <param name="childHandler">Routes to remove from the route table.</param>
		/// <returns>The result for each route that was removed, or failed to be removed.</returns>
		private SymbolFactoryPaneSite[] DisconnectBookmark(Func<IEnumerable<Route>> childHandler) {
			var result = new List<SymbolFactoryPaneSite>();

			lock (this.childHandler) {
				// The callback runs inside the lock, so the set of routes it yields cannot change
				// before each one is removed.
				foreach (var route in childHandler()) {
					// A null route throws partway through, so routes already removed stay removed
					// and their events have already fired.
					if (route == null)
						throw new ArgumentException("Got null route from callback", "getRoutes");

					var removeResult = ProcessServicePaneSite.OrderDisk(this.sessionPosition, route);
					// The removed event fires only for currentOptions; every other result is still
					// returned to the caller.
					if (removeResult == SymbolFactoryPaneSite.currentOptions)
						DisableBookmark(new ControlStackPaneSite((Route)route.DeepClone()));
					result.Add(removeResult);
				}
			}

			return result.ToArray();
		}
		#endregion
		/// <summary>Checks whether this source and destination pair exists locally.</summary>
		/// <returns>Indication of whether this exact pair is a member of the local route table.</returns>
		internal SymbolFactoryPaneSite ExtractToolbar(Route childHandler) {
			// The check and the status lookup share the lock, so a concurrent removal cannot fall
			// between them.
			lock (this.childHandler)
				return sessionPosition.SortDockingPane.ResolveAction(childHandler) ?
					ProcessServicePaneSite.RebuildStore(sessionPosition, childHandler) : SymbolFactoryPaneSite.hiddenTabs;
		}

		public override string ToString() {
			return "Routing server at " + sessionPosition;
		}

		#region Private Implementation

		/// <summary>Creates routes between from all visible domains to all visible domains.</summary>
		/// <param name="childHandler">The client to create the routes for.</param>
		/// <param name="sessionPosition">The address squares from which to make routes.</param>
		/// <param name="idInstance">The address squares to which to make routes.</param>
		/// <param name="userDataAvailable">Layer(s) over which relaying is to be performed.</param>
		/// <returns>Zero or more status token values indicating what occurred with each route.</returns>
		private SymbolFactoryPaneSite[] CleanTextFile(SolraLor.HostID childHandler, IEnumerable<SolraLor.Address> sessionPosition, IEnumerable<SolraLor.Address> idInstance, Layers userDataAvailable) {
			var result = new List<SymbolFactoryPaneSite>();

			// Routes are made and made events are raised while the lock is held, so handlers run
			// inside it and must not wait on another thread that needs this group.
			lock (this.childHandler)
				foreach (var item in ProcessServicePaneSite.SearchServer(this.sessionPosition, childHandler, sessionPosition, idInstance, userDataAvailable)) {
					// Only currentOptions raises the made event; the result list keeps one entry
					// per item, whatever its status.
					if (item.Item1 == SymbolFactoryPaneSite.currentOptions)
						OrderTreeNode(new ControlStackPaneSite(item.Item2));
					result.Add(item.Item1);
				}

			return result.ToArray();
		}
		/// <summary>Adds the specified routes and raises the route-made event for each route that succeeded.</summary>
		/// <param name="childHandler">The routes to add.</param>
		/// <returns>The result for each route.</returns>
		internal SymbolFactoryPaneSite[] UnregisterProcess(List<Route> childHandler) {
			var result = new List<SymbolFactoryPaneSite>();

			lock (this.childHandler) {
				foreach (var route in childHandler) {
					// Each route is handled on its own: a failure is recorded in the result list
					// and does not stop the ones after it.
					var unmakeResult = ProcessServicePaneSite.AttachAssistant(this.sessionPosition, route);
					if (unmakeResult == SymbolFactoryPaneSite.currentOptions)
						this.OrderTreeNode(new ControlStackPaneSite((Route)route.DeepClone()));
					result.Add(unmakeResult);
				}
			}

			return result.ToArray();
		}
		/// <summary>Raises the OnRouteMade event.</summary>
		/// <param name="childHandler">Route to report as made.</param>
		private void OrderTreeNode(ControlStackPaneSite childHandler) {
			// The delegate is copied to a local first, so a handler that unsubscribes between the
			// null check and the call cannot cause a null call.
			var handler = idInstance;
			if (handler != null)
				handler(this, childHandler);
		}
		/// <summary>Raises the OnRouteRemoved event.</summary>
		/// <param name="childHandler">Route to report as removed.</param>
		private void DisableBookmark(ControlStackPaneSite childHandler) {
			var handler = userDataAvailable;
			if (handler != null)
				handler(this, childHandler);
		}

		private static SymbolFactoryPaneSite FreeNode(SolraLor.Address childHandler) {
			return SymbolFactoryPaneSite.idInstance;
		}
		private static SymbolFactoryPaneSite FormatIcon(SolraLor.Address childHandler) {
			return SymbolFactoryPaneSite.userDataAvailable;
		}
		/// <summary>Gets the address square from a given domain instance.</summary>
		/// <param name="childHandler">Domain to pick up address component for.</param>
		/// <returns>The address square.</returns>
		private static SolraLor.Address CleanReference(SolraLor.Domains.Domain childHandler) {
			return childHandler.Address;
		}
		/// <summary>Gets the layer from a specified route.</summary>
		/// <param name="childHandler">The route to compare.</param>
		/// <returns>The route layer.</returns>
		private static Layers ChangeNetwork(Route childHandler) {
			return childHandler.Layer;
		}
		private SolraLor.Domains.Domain CleanTeltanex(SolraLor.Address childHandler) {
			return AttachContext.Domains.Redirector.GetRedirectedDomain(childHandler);
		}

		private NetManager AttachContext {
			get { return sessionPosition.SelectAction; }
		}
		private PRIRORA.Severity.SeverityTraceSource CloseConfig {
			get { return sessionPosition.dataMap; }
		}
		#endregion
		#region Logging
		private void DisableNode(string childHandler, string sessionPosition, IEnumerable<SolraLor.Address> idInstance) {
			// add domain members to trace message if requested by trace listener
			if (CloseConfig.Switch.ShouldTrace(TraceEventType.Error))
				CloseConfig.TraceEvent(TraceEventType.Error, 0, "{0}: encountered non-registered {1}: {2}.", childHandler, sessionPosition,
					Utils.PaneTokenPaneSite.DetachMenu(idInstance, false));
		}
		#endregion

		#region Helper Implementation
		private sealed class ControlScopePaneSite {
			public SolraLor.Domains.IManagesDomains childHandler;

			public Boolean RebuildNode(SolraLor.Address childHandler) { return this.childHandler.GetDomain(childHandler) == null; }

			public Boolean DetachMenu(SolraLor.Address childHandler) { return this.childHandler.GetDomain(childHandler) == null; }
		}

		private sealed class ConfigManagerPaneSite {
			public HostID childHandler;
			public AddinTokenPaneSite sessionPosition;
			public SolraLor.Address idInstance;
			public SolraLor.Address userDataAvailable;

			public IEnumerable<SymbolFactoryPaneSite> OrderDisk(IGrouping<Layers, Route> childHandler) {
				var routes = childHandler.ToArray();
				var routeCount = routes.Length;

				var sources = new List<SolraLor.Address>(routeCount);
				var destinations = new List<SolraLor.Address>(routeCount);

				foreach (var route in routes) {
					// A route whose source lies in the original domain has its source moved to the
					// target. Otherwise, one whose destination lies there has its destination
					// moved. A route matching neither side is left out. The sources and
					// destinations lists stay index-aligned.
					if (idInstance.EqualsOrNests(route.Source.Address)) {
						sources.Add(userDataAvailable.SuperimposeOn(route.Source.Address));
						destinations.Add(route.Destination.Address);
					} else if (idInstance.EqualsOrNests(route.Destination.Address)) {
						sources.Add(route.Source.Address);
						destinations.Add(userDataAvailable.SuperimposeOn(route.Destination.Address));
					}
				}

				// Creation runs under the group lock once per layer group. Events are raised the
				// same way as in ChangeMethod.
				return sessionPosition.CleanTextFile(this.childHandler, sources, destinations, childHandler.Key);
			}
		}

		private sealed class VectorPaneSite {
			public Func<SolraLor.Address, SolraLor.Domains.Domain> childHandler;

			public SolraLor.Domains.Component[] sessionPosition;
			public SolraLor.Domains.Component[] idInstance;

			public AddinTokenPaneSite userDataAvailable;

			public SolraLor.Domains.Component[] DisconnectServer(SolraLor.Address childHandler) {
				// An address that is not fully qualified expands to all nested domains, each
				// passed through the redirect lookup. Results that are not components are dropped.
				// A fully qualified address gives exactly one entry, which can be null if the
				// redirected domain is not a component.
				return !childHandler.IsFullyQualified ? userDataAvailable.AttachContext.Domains.GetNestedDomains(childHandler, NetworkTypes.RoutingAssignerArgs.IoStyle.Content, SolraLor.Signals.None).Select(CloseConfig).Select(this.childHandler).OfType<SolraLor.Domains.Component>().ToArray() : new SolraLor.Domains.Component[] { (this.childHandler(childHandler) as SolraLor.Domains.Component) };
			}

			public IEnumerable<Route> AttachContext() {
				var routes = new List<Route>();

				// Every source component is paired with every destination component. For each
				// pair, the source's command routes are filtered against the target's event side,
				// so the work grows with the product of the two counts.
				foreach (var clientAddress in this.sessionPosition.OfType<SolraLor.Domains.Component>().Select(DisableNode)) {
					foreach (var targetAddress in this.idInstance.OfType<SolraLor.Domains.Component>().Select(ChangeMethod))
			            routes.AddRange(ClientAttributePaneSite.AttachAssistant(userDataAvailable.sessionPosition.SortDockingPane.OrderTemplate(clientAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.Command), targetAddress, NetworkTypes.RoutingAssignerArgs.IoStyle.Event));
				}
				return routes;
			}

			private static SolraLor.Address CloseConfig(SolraLor.Domains.Domain childHandler) { return childHandler.Address; }
			/// <summary>
			/// These casts assume every component here is a Domain. Any other kind throws
			/// InvalidCastException.
			/// </summary>
			private static SolraLor.Address DisableNode(SolraLor.Domains.Component childHandler) { return ((SolraLor.Domains.Domain)childHandler).Address; }
			private static SolraLor.Address ChangeMethod(SolraLor.Domains.Component childHandler) { return ((SolraLor.Domains.Domain)childHandler).Address; }
		}

		private sealed class MenuTablePaneSite {
			public SolraLor.Address childHandler;
			public IEnumerable<SolraLor.Domains.Domain> sessionPosition;

			public AddinTokenPaneSite idInstance;

			public IEnumerable<Route> SearchServer() {
				// Content routes are gathered from every domain, then only those accepted by
				// EditPane for this address are kept. The sequence is lazy and is evaluated each
				// time it is enumerated.
				return sessionPosition.SelectMany(OrderDisk).Where(RebuildStore);
			}

			private IEnumerable<Route> OrderDisk(SolraLor.Domains.Domain childHandler) {
				return idInstance.sessionPosition.SortDockingPane.OrderTemplate(childHandler.Address, NetworkTypes.RoutingAssignerArgs.IoStyle.Content);
			}
			public Boolean RebuildStore(Route childHandler) {
				return idInstance.sessionPosition.EditPane.DisconnectServer(this.childHandler, childHandler);
			}
		}

		private sealed class AspectHelperPaneSite {
			public AddinTokenPaneSite childHandler;
			public HostID sessionPosition;

			/// <summary>
			/// The query runs each time the delegate is called, which happens inside the removal
			/// lock.
			/// </summary>
			public IEnumerable<Route> DetachMenu() { return childHandler.sessionPosition.SortDockingPane.ReduceAspect(sessionPosition); }
		}

		private sealed class PathListPaneSite {
			public AddinTokenPaneSite childHandler;
			public SolraLor.Address sessionPosition;

			/// <summary>
			/// All content routes at this address are chosen, whether the address is their source
			/// or their destination.
			/// </summary>
			public IEnumerable<Route> DetachMenu() { return childHandler.sessionPosition.SortDockingPane.OrderTemplate(sessionPosition, NetworkTypes.RoutingAssignerArgs.IoStyle.Content); }
		}

		#endregion
	}
}
