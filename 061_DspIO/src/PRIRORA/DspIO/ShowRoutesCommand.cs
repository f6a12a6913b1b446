/*
 * Implements the SIGNALROUTES diagnostic command, which prints the DSP signal routes found under
 * an I/O Net domain. The command resolves the mandatory domain name to an address and collects the
 * source or dest page contexts under it. It groups those contexts by routable so the injected
 * DspSignalRouter is queried once per routable. Each leg of a group is then turned into text by
 * one of two small formatter classes, and the command prints that text under a heading for the
 * routable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;

using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Implements a command for querying DSP signal routes.
    /// </summary>
    [Export(typeof(Diagnostics.ICommand))]
    internal class ShowRoutesCommand : DspIOCommandBase, Diagnostics.ICommand
    {
        #region Fields

        /// <summary>
        /// Shared router supplied by MEF; the two GetRoutes methods read per-leg route maps from
        /// it.
        /// </summary>
        private readonly DspSignalRouter router;

        #endregion

        #region Constructor

        /// <summary>
        /// Private, so only MEF builds this command, passing both the registry and the router.
        /// </summary>
        [ImportingConstructor]
        private ShowRoutesCommand(DspIORegistry registry, DspSignalRouter signalRouter) : base(registry)
        {
            router = signalRouter;
        }

        #endregion

        #region Properties

        /// <summary>
        /// <see cref="CmdBase"/> object for the <see cref="ShowRoutesCommand"/> tool.
        /// </summary>
        public CmdBase Cmd
        {
            get
            {
                const string name = "SIGNALROUTES";
                const string help = "Queries DSP signal routes.";

                CmdArgsDelegate callback = OnCommand;

                var args = new Argument[]
                {
                    new MandatoryArgument(DspIOCommandBase.DomainNameArg, "I/O Net domain within which to display associated DSP signal routes."),
                    new SwitchArgument('s', SourcesArg, "Show routes from DSP source(s)"),
                    new SwitchArgument('d', DestsArg, "Show routes to DSP destination(s)")
                };

                return new Cmd(name, help, callback, args);
            }
        }

        #endregion

        #region Methods

        private void OnCommand(UserArgumentValues values)
        {
            string domainName;
            // Missing the mandatory domain name, the command returns without printing anything.
            if (!values.GetValueForArgument(DspIOCommandBase.DomainNameArg, out domainName))
                return;

            Address searchRoot = Domains.Resolve(new DomainName(domainName));

            if (searchRoot.IsFullyMasked)
            {
                Console.WriteLine("Error: could not resolve domain name \"{0}\".", domainName);
                return;
            }

            bool showSources = values.ArgumentIsPresent(SourcesArg);
            bool showDests = values.ArgumentIsPresent(DestsArg);

            // Neither switch or both switches print both sections, and each printed section is
            // followed by a blank line.
            if (showSources || !showDests)
            {
                ShowSourceRoutes(searchRoot);
                Console.WriteLine();
            }

            if (showDests || !showSources)
            {
                ShowDestRoutes(searchRoot);
                Console.WriteLine();
            }
        }

        #region View

        private void ShowSourceRoutes(Address root)
        {
            var sources = GetSources(root).ToArray();
            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }

            // Grouping by routable means a routable with several legs gives one router query and
            // one heading. Groups that yield no route strings are dropped before printing.
            var routes = sources.GroupBy(source => source.DspObject.Routable)
                                    .Select(CollectSourceRoutes)
                                    .Where(activity => activity.routes.Length > 0)
                                    .ToArray();

            // This message differs from "No sources." so the user can tell that sources exist but
            // none of them has a route.
            if (routes.Length == 0)
            {
                Console.WriteLine("No routes from any source.");
                return;
            }

            foreach (var activity in routes)
            {
                IDspSource source = activity.source;
                // The heading is built from the group key's registered address, turned into a full
                // name by Domains.Lookup.
                var address = Registry.Sources.GetAddress(source);
                var fullName = Domains.Lookup(address);
                string path = fullName.ToString();

                Console.WriteLine("From " + path + ":");

                // Write rather than WriteLine, because each source route string already ends each
                // of its lines through AppendLine in SourceRouteFormatter.
                foreach (var route in activity.routes)
                    Console.Write(route);
            }
        }

        private void ShowDestRoutes(Address root)
        {
            var dests = GetDests(root).ToArray();
            if (dests.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }

            // Same grouping and filtering as for sources, with the pairs built by
            // CollectDestRoutes.
            var routes = dests.GroupBy(dest => dest.DspObject.Routable).Select(CollectDestRoutes)
                              .Where(set => set.routes.Length > 0).ToArray();
            if (routes.Length == 0)
            {
                Console.WriteLine("No routes to any destination.");
                return;
            }

            foreach (var routeSet in routes)
            {
                IDspDest dest = routeSet.dest;
                var address = Registry.Dests.GetAddress(dest);
                var fullName = Domains.Lookup(address);
                string path = fullName.ToString();

                Console.WriteLine("To " + path + ":");

                // Dest route strings carry no line end of their own, so each one gets WriteLine.
                foreach (var route in routeSet.routes)
                    Console.WriteLine(route);
            }
        }

        private IEnumerable<string> GetRoutesToDest(IGrouping<IDspDest, PageContext<IDspDest>> group)
        {
            // A null map from the router means this routable has no routes, so the group gives an
            // empty sequence.
            var backLeg = router.PublishQueue(group.Key);
            if (backLeg == null)
                return Enumerable.Empty<string>();

            // The formatter carries the router's map and this command, so its Format method can
            // serve as a Func of leg to string.
            Func<int, string> format = new DestRouteFormatter
                                                                {
                                                                    sourceLegs = backLeg,
                                                                    owner = this
                                                                }.Format;

            // Each grouped context gives one leg. Legs the formatter cannot represent come back
            // null and are dropped, and ToArray evaluates the routes here, at once.
            return
                group.Select(dest => dest.DspObject.Leg)
                              .Select(format)
                              .WhereNotNull()
                              .ToArray();
        }

        private IEnumerable<string> GetRoutesFromSource(IGrouping<IDspSource, PageContext<IDspSource>> group)
        {
            // The forward map relates each source leg to a set of destination legs; null is
            // treated as having no routes.
            var forwardFactory = router.RegisterReference(group.Key);
            if (forwardFactory == null)
                return Enumerable.Empty<string>();

            Func<int, string> format = new SourceRouteFormatter
                                                {
                                                    destLegs = forwardFactory,
                                                    owner = this
                                                }.Format;

            return
                group.Select(source => source.DspObject.Leg)
                              .Select(format)
                              .WhereNotNull()
                              .ToArray();
        }

        /// <summary>
        /// Pairs the routable with its route strings; ShowSourceRoutes later filters on the routes
        /// field of this pair.
        /// </summary>
        private DatabaseManager<IDspSource, string[]> CollectSourceRoutes(IGrouping<IDspSource, PageContext<IDspSource>> group) { return new DatabaseManager<IDspSource, string[]>(group.Key, GetRoutesFromSource(group).ToArray()); }

        private MenuSet<IDspDest, string[]> CollectDestRoutes(IGrouping<IDspDest, PageContext<IDspDest>> group) { return new MenuSet<IDspDest, string[]>(group.Key, GetRoutesToDest(group).ToArray()); }

        #endregion

        #region Handler object classes

        /// <summary>
        /// Formats one dest leg as the single source leg feeding it. For example, if leg 2 maps to
        /// a source leg whose context shows as X, the output is " 2 &lt;- X".
        /// </summary>
        private sealed class DestRouteFormatter
        {
            public Dictionary<int, RoutableLeg<IDspSource>> sourceLegs;
            public ShowRoutesCommand owner;

            public string Format(int leg)
            {
                // A leg with no entry in the map, or whose source leg gives no context, yields
                // null so the caller drops it.
                if (!sourceLegs.ContainsKey(leg))
                    return null;

                var representationResult = owner.SourceContext.IncreaseProcess(sourceLegs[leg]);
                if (representationResult != null)
                    return string.Format(" {0} <- {1}", leg, representationResult);

                return null;
            }
        }

        private sealed class SourceRouteFormatter
        {
            public Dictionary<int, CloneableHashSet<RoutableLeg<IDspDest>>> destLegs;
            public ShowRoutesCommand owner;

            /// <summary>
            /// A source leg can feed several destinations, so this formatter can return several
            /// lines, one " leg -&gt; dest" line for each destination. For example, leg 1 with two
            /// destinations gives two lines that both start with " 1 -&gt;".
            /// </summary>
            public string Format(int leg)
            {
                if (!destLegs.ContainsKey(leg))
                    return null;

                var backings =
                    destLegs[leg].Select(network => owner.DestContext.IncreaseProcess(network))
                             .WhereNotNull()
                             .ToArray();

                // When none of the destination legs gives a context, the result is null instead of
                // an empty string, so the leg is dropped.
                if (backings.Length == 0)
                    return null;

                var ret = new StringBuilder();
                foreach (var backing in StreamInvoker.ClearCommand<IDspDest>(backings))
                    ret.AppendLine(string.Format(" {0} -> {1}", leg, backing));

                return ret.ToString();
            }
        }

        #endregion

        #endregion
    }
}
