namespace DspIO {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using PRIRORA.CmdInterp;
    using PRIRORA.DspIO;
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine;
    using PRIRORA.UtilsLib;

    /// Implements the library's SIGNALROUTES command.
    internal class PackageSetConditionSet : ActionManagerConditionSet {
        private readonly PRIRORA.DspIO.DspSignalRouter router;

        //---------- PackageSetConditionSet Public Methods

        /// Constructs a new PackageSetConditionSet instance.
        internal PackageSetConditionSet(DspIoRegistry registry, PRIRORA.DspIO.DspSignalRouter signalRouter) : base(registry) {
            router = signalRouter;
        }

        //---------- PackageSetConditionSet Public Properties

        /// <summary>
        /// Gets a command that queries DSP routes for relevant endpoints within an
        /// I/O Net domain.
        /// </summary>
        public CmdBase OrderActivity {
            get {
                return new Cmd("SIGNALROUTES", "Queries DSP signal routes.", OnSignalRoutes,
                    new MandatoryArgument(wrapperLength,
                        "I/O Net domain within which to display associated DSP signal routes."),
                    new SwitchArgument('s', wrapperAvailable,
                        "Show routes from DSP source(s)"),
                    new SwitchArgument('d', nextHandler,
                        "Show routes to DSP destination(s)"));
            }
        }

        //---------- PackageSetConditionSet Private Methods

        /// Callback for the SIGNALROUTES command.
        private void OnSignalRoutes(UserArgumentValues args) {
            string domainName;
            // If the mandatory domain argument has no value, the command returns without any
            // output.
            if (!args.GetValueForArgument(ActionManagerConditionSet.wrapperLength, out domainName)) {
                return;
            }
            Address address = ResolveSymbol.Resolve(new DomainName(domainName),
                                        RoutingAssignerArgs.IoStyle.SlotBased);
            // A fully masked address means the name did not resolve. The Show methods assert this
            // never reaches them.
            if (address.IsFullyMasked) {
                System.Console.WriteLine("Error: could not resolve domain name \"" + domainName + "\".");
                return;
            }
            bool showSources = args.ArgumentIsPresent(wrapperAvailable);
            bool showDests = args.ArgumentIsPresent(nextHandler);
            // Neither switch means both lists are shown. Both switches also show both. A single
            // switch shows only its own list.
            if (showSources || !showDests) {
                ShowSources(address);
                System.Console.WriteLine();
            }
            if (showDests || !showSources) {
                ShowDests(address);
                System.Console.WriteLine();
            }
        }

        /// Handles the case where sources are being queried.
        private void ShowSources(Address domain) {
            PriroraAssert.Assert(!domain.IsFullyMasked);
            var sources = FormatVector(domain).ToArray();
            if (!sources.Any()) {
                System.Console.WriteLine("No sources.");
                return;
            }

            // Grouping by the routable object queries the router once per object, however many
            // pads it has. Objects whose route list comes back empty are dropped, so a header is
            // printed only when it has lines under it.
            var routeInfos = sources.GroupBy(source => source.DspObject.Routable).Select(GetSourceRouteInfo)
                 .Where(info => info.routes.Length != 0).ToArray();
            if (!routeInfos.Any()) {
                System.Console.WriteLine("No routes from any source.");
                return;
            }

            foreach (var info in routeInfos) {
                // The header name comes from the registry address of the grouped object, not from
                // any single pad's domain.
                var name = ((object)ResolveSymbol.Lookup(DspIoRegistry.Sources.GetAddress(info.source))).ToString();
                System.Console.WriteLine("From " + name + ":");
                foreach (var route in info.routes) {
                    System.Console.Write(route);
                }
            }
        }

        /// Handles the case where destinations are being queried.
        private void ShowDests(Address domain) {
            PriroraAssert.Assert(!domain.IsFullyMasked);

            var dests = SearchProject(domain).ToArray();
            if (!dests.Any()) {
                System.Console.WriteLine("No destinations.");
                return;
            }

            // Grouping by the routable object queries the router once per object. Objects with no
            // describable routes are removed before anything is printed.
            var routeInfos = dests.GroupBy(dest => dest.DspObject.Routable)
                 .Select(GetDestRouteInfo)
                 .Where(info => info.routes.Length != 0).ToArray();
            if (!routeInfos.Any()) {
                System.Console.WriteLine("No routes to any destination.");
                return;
            }

            foreach (var info in routeInfos) {
                var name = ((object)ResolveSymbol.Lookup(DspIoRegistry.Dests.GetAddress(info.dest))).ToString();
                System.Console.WriteLine("To " + name + ":");
                foreach (string route in info.routes) {
                    System.Console.WriteLine(route);
                }
            }
        }

        /// Returns the routes that lead to a destination.
        private IEnumerable<string> GetDestRoutes(IGrouping<IDspDest, TemplateDesignerConditionSet<IDspDest>> group) {
            var collector = new DialogConditionSet { owner = this };
            PriroraAssert.Assert(group != null);
            collector.routes = router.DetachWindow(group.Key);
            // A null result from the router means the object has no routes. Returning an empty
            // sequence lets the caller's Length filter drop the group.
            if (collector.routes == null) {
                return Enumerable.Empty<string>();
            }

            Func<int, string> describe = collector.DeleteStore;
            // Each pad is described by its leg index. Legs without a route, or without a store,
            // yield null and are removed. ToArray evaluates this while the collector's route table
            // is set.
            return group.Select(item => item.DspObject.Leg).Select(describe).WhereNotNull().ToArray();
        }

        /// Returns the routes that lead from a source.
        private IEnumerable<string> GetSourceRoutes(IGrouping<IDspSource, TemplateDesignerConditionSet<IDspSource>> group) {
            var collector = new MemoryDictionaryConditionSet { owner = this };
            PriroraAssert.Assert(group != null);
            collector.routes = router.IncreaseConnection(group.Key);
            // A null result from the router means the object has no routes. Returning an empty
            // sequence lets the caller's Length filter drop the group.
            if (collector.routes == null) {
                return Enumerable.Empty<string>();
            }

            Func<int, string> describe = collector.DeleteStore;
            // Each pad is described by its leg index, and pads that yield null are removed.
            // ToArray forces evaluation now rather than when the caller enumerates.
            return group.Select(item => item.DspObject.Leg).Select(describe).WhereNotNull().ToArray();
        }

        /// Returns an info object that contains the routes from a source.
        private SelectionSerializerConditionSet<IDspSource, string[]> GetSourceRouteInfo(IGrouping<IDspSource, TemplateDesignerConditionSet<IDspSource>> group) {
            return new SelectionSerializerConditionSet<IDspSource, string[]>(group.Key, GetSourceRoutes(group).ToArray());
        }

        /// Returns an info object that contains the routes to a destination.
        private ServerInfoConditionSet<IDspDest, string[]> GetDestRouteInfo(IGrouping<IDspDest, TemplateDesignerConditionSet<IDspDest>> group) {
            return new ServerInfoConditionSet<IDspDest, string[]>(group.Key,
                GetDestRoutes(group).ToArray());
        }

        /// Collects route information so that routes can be listed
        /// in right aligned format.
        private class DialogConditionSet {
            /// All routes.
            public Dictionary<int, PRIRORA.RoutingEngine.IO.RoutableLeg<IDspSource>> routes;

            public PackageSetConditionSet owner;

            /// Returns the store for <c>IDspSource</c> at a given memory location
            /// if one exists.
            /// <param name="index">The memory location of the <c>IDspSource</c> to retrieve.
            /// </param>
            /// <returns>The store for an <c>IDspSource</c> as it might appear in the
            /// middle of a route.
            /// </returns>
            public string DeleteStore(int index) {
                // A missing index means this memory slot has no route. Null tells the caller to
                // skip it instead of printing an empty line.
                if (!routes.ContainsKey(index)) {
                    return null;
                }
                var store = owner.NamedSourceFactory.DeleteStore(routes[index]);
                // Null is returned when the leg has no store. For example, index 3 with store "X"
                // gives " 3 <- X".
                return store != null
                        ? string.Format(" {0} <- {1}", index, store)
                        : null;
            }
        }

        /// Collects route information so that routes can be listed
        /// in right aligned format.
        private class MemoryDictionaryConditionSet {
            /// All routes.
            public Dictionary<int, CloneableHashSet<PRIRORA.RoutingEngine.IO.RoutableLeg<IDspDest>>> routes;

            public PackageSetConditionSet owner;

            /// Returns the store for <c>IDspDest</c>s at a given memory location
            /// if one exists.
            /// <param name="index">The memory location of the
            /// <c>IDspDest</c> to retrieve.</param>
            /// <returns>A store for one or more <c>IDspDest</c>s as they might appear
            /// in the middle of a route.</returns>
            public string DeleteStore(int index) {
                // A missing index means this memory slot has no route, so null is returned and the
                // caller skips it.
                if (!routes.ContainsKey(index)) {
                    return null;
                }
                var stores = routes[index].Select(owner.NamedDestFactory.DeleteStore)
                    .WhereNotNull().ToArray();
                // If every leg at this slot lacks a store, the slot is omitted rather than shown
                // with no targets.
                if (stores.Length == 0) {
                    return null;
                }
                var builder = new StringBuilder();
                // Display store(s) in right-aligned format.
                foreach (var line in VectorLoaderConditionSet.PublishAssistant(stores)) {
                    // Every store line repeats the slot index and ends with a newline, so the
                    // returned block already ends in a line break. With two stores at index 2 it
                    // holds two lines, each starting " 2 -> ".
                    builder.AppendLine(string.Format(" {0} -> {1}", index, line));
                }
                return builder.ToString();
            }
        }
    }
}
