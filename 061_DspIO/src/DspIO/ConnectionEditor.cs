/*
 * Implements the DSPRoutes console command, which prints DSP crosspoint routes for the components
 * nested in an I/O Net domain. OnQuery resolves the domain and gathers the DSP sources and/or
 * destinations from the NodeDesigner queries. It groups them by their DSP object and looks up each
 * group's crosspoint map in the shared WindowTree. Each source crosspoint is described with the
 * destinations routed from it, and each destination crosspoint with the source routed to it.
 * Groups that yield no route text are dropped before printing.
 */
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace DspIO
{
    /// <summary>
    /// Provides methods to query DSP crosspoint associations for a given I/O domain and I/O type.
    /// </summary>
    internal class ConnectionEditor : NodeDesigner
    {
        /// <summary>
        /// Crosspoint route lookup, queried by source or destination key; it is supplied by the
        /// caller and only read here.
        /// </summary>
        private readonly WindowTree crosspoints;

        public ConnectionEditor(WindowTree crosspoints, LineInvoker component, AddinType commands)
            : base(component)
        {
            this.crosspoints = crosspoints;

            commands.ToggleConnection(new Symbol("DSPRoutes", "Query DSP crosspoint routes", OnQuery,
                new MenuItemResolver(NodeDesigner.childHandler, "I/O Net domain within which to display associated DSP I/O."),
                new OutlineEditor('s', NodeDesigner.sessionPosition, "Show routes from DSP source(s)"),
                new OutlineEditor('d', NodeDesigner.idInstance, "Show routes to DSP destination(s)")));
        }

        private void OnQuery(StreamStream args)
        {
            string domainName;

            // Without a domain name the command returns silently, with no message.
            if (!args.DisconnectServer(NodeDesigner.childHandler, out domainName)) return; // Exits this method.

            Address address = UnregisterProcess.Resolve(new DomainName(domainName));

            if (address.IsFullyMasked)
            {
                Console.WriteLine("Error: could not resolve domain name \"{0}\".", domainName);
                return; // Exits this method.
            }


            var showSources = args.AttachAssistant(sessionPosition);
            var showDestinations = args.AttachAssistant(idInstance);

            // The flag rule matches DSPIO: with no flags both directions are shown, and each
            // section is followed by a blank line.
            if (showSources || !showDestinations)
            {
                ShowSourceRoutes(address);
                Console.WriteLine();
            }

            if (showDestinations || !showSources)
            {
                ShowDestinationRoutes(address);
                Console.WriteLine();
            }
        }

        private void ShowSourceRoutes(Address address)
        {
            MenuItemList<TextFileQueue>[] sources = this.IncreasePane(address).ToArray();

            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return; // Exits this method.
            }


            // Items that share a DSP object are grouped so each object's crosspoints are looked up
            // once. CreateSourceRoutes materializes the route text, which lets groups with no
            // routes be filtered out here.
            ActivityAttribute<TextFileQueue, string[]>[] routesBySource = sources.GroupBy(GetSource).Select(CreateSourceRoutes).Where(item => item.routes.Length > 0).ToArray();

            if (routesBySource.Length == 0)
            {
                Console.WriteLine("No routes from any source.");
                return; // Exits this method.
            }


            foreach (var cur in routesBySource)
            {
                // Maps the grouped source back to an address through the component's source
                // collection, then to a display name.
                var name = UnregisterProcess.Lookup(Exit.RebuildStore.DisconnectServer(cur.source));
                Console.WriteLine("From " + name + ":");

                // Uses Write rather than WriteLine because each source route string is built with
                // AppendLine and already ends with a line break.
                foreach (string route in cur.routes) Console.Write(route);
            }
        }

        private void ShowDestinationRoutes(Address address)
        {
            MenuItemList<AssistantTree>[] destinations = this.DisconnectBookmark(address).ToArray();

            if (destinations.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return; // Exits this method.
            }


            DiskSet<AssistantTree, string[]>[] routesByDestination = destinations.GroupBy(GetDestination).Select(CreateDestinationRoutes).Where(item => item.routes.Length > 0).ToArray();

            if (routesByDestination.Length == 0)
            {
                Console.WriteLine("No routes to any destination.");
                return; // Exits this method.
            }


            foreach (var cur in routesByDestination)
            {
                var name = UnregisterProcess.Lookup(Exit.AttachAssistant.DisconnectServer(cur.dest));
                Console.WriteLine("To " + name + ":");

                foreach (string route in cur.routes) Console.WriteLine(route);
            }
        }

        /// <summary>
        /// Lists the source routed to each crosspoint of the destinations in the given grouping.
        /// </summary>
        private IEnumerable<string> GetDestinationRoutes(IGrouping<AssistantTree, MenuItemList<AssistantTree>> group)
        {
            // Maps each crosspoint index to the routed source entry; null means the destination
            // has no crosspoint routes at all.
            Dictionary<int, NetworkResolverPaneSite<TextFileQueue>> routes = this.crosspoints.DisconnectBookmark(group.Key);
            if (routes == null) return Enumerable.Empty<string>();

            // Returns null when an index has no route entry, or when its entry does not convert to
            // a source item. Otherwise index 3 gives " 3 <- " followed by the source's text.
            Func<int, string> describe = index =>
            {
                if (!routes.ContainsKey(index)) return null;

                MenuItemList<TextFileQueue> source = this.ToggleConnection.DetachMenu(routes[index]);
                return source != null ? string.Format(" {0} <- {1}", index, source) : null;
            };


            // Each item's DspObject.CopyCommand serves as the crosspoint index passed to describe;
            // ToArray runs the lookups now rather than on later enumeration.
            return PaneTokenPaneSite.RebuildNode(group.Select(item => item.DspObject.CopyCommand).Select(describe)).ToArray();
        }

        /// <summary>
        /// Lists the destinations routed from each crosspoint of the sources in the given grouping.
        /// </summary>
        private IEnumerable<string> GetSourceRoutes(IGrouping<TextFileQueue, MenuItemList<TextFileQueue>> group)
        {
            // For a source, each crosspoint index maps to a collection of destination entries,
            // which is enumerated per index below.
            Dictionary<int, EmulatorEventArgsPaneSite<NetworkResolverPaneSite<AssistantTree>>> routes = this.crosspoints.IncreasePane(group.Key);
            if (routes == null) return Enumerable.Empty<string>();

            Func<int, string> describe = index =>
            {
                if (!routes.ContainsKey(index)) return null;

                // Converts each routed entry to a destination item; if none remain, this
                // crosspoint contributes nothing.
                MenuItemList<AssistantTree>[] destinations = PaneTokenPaneSite.RebuildNode(routes[index].Select(this.UncheckAddin.DetachMenu)).ToArray();
                if (destinations.Length == 0) return null;

                StringBuilder text = new StringBuilder();
                // Writes one line per destination, prefixed with the crosspoint index (for example
                // " 3 -> " plus the aligned destination line). All lines for one crosspoint are
                // returned as a single string.
                foreach (string line in FileTree.RebuildNode(destinations)) text.AppendLine(string.Format(" {0} -> {1}", index, line));
                return text.ToString();
            };


            return PaneTokenPaneSite.RebuildNode(group.Select(item => item.DspObject.CopyCommand).Select(describe)).ToArray();
        }

        /// <summary>
        /// The grouping key is the DSP object that the item refers to; GetDestination does the same
        /// for destinations.
        /// </summary>
        private static TextFileQueue GetSource(MenuItemList<TextFileQueue> item) { return item.DspObject.ProcessQueue; }
        private ActivityAttribute<TextFileQueue, string[]> CreateSourceRoutes(IGrouping<TextFileQueue, MenuItemList<TextFileQueue>> group) { return new ActivityAttribute<TextFileQueue, string[]>(group.Key, this.GetSourceRoutes(group).ToArray()); }

        private static AssistantTree GetDestination(MenuItemList<AssistantTree> item) { return item.DspObject.ProcessQueue; }
        private DiskSet<AssistantTree, string[]> CreateDestinationRoutes(IGrouping<AssistantTree, MenuItemList<AssistantTree>> group) { return new DiskSet<AssistantTree, string[]>(group.Key, this.GetDestinationRoutes(group).ToArray()); }
    }
}
