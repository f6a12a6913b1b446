/*
 * Provides the "Signalroutes" console command, which prints the current DSP signal routes within
 * one I/O Net domain. OnSignalroutes resolves the domain and picks the source listing, the
 * destination listing or both. Each listing groups the domain's entries by routable object and
 * asks the signal router for that object's legs. A nested formatter then turns each leg into text,
 * and objects left with no routed legs are skipped. Source listings show "leg -> destination"
 * lines, and destination listings show "leg <- source" lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace DspIO
{
    class LineOptionsActivityQueue : MethodListActivityQueue
    {
        #region --------------------------- Construction --------------------------- //

        internal LineOptionsActivityQueue(DspIoRegistry registry, DspSignalRouter router)
            : base(registry)
        {
            signalRouter = router;
        }

        #endregion

        #region ---------------------------- Properties ---------------------------- //

        /// <summary>
        /// Builds a new command object on each read, binding the mandatory domain argument and the
        /// -s and -d switches to OnSignalroutes.
        /// </summary>
        public CmdBase ClearStore
        {
            get
            {
                return new Cmd("Signalroutes", "Queries DSP signal routes.", OnSignalroutes,
                               new MandatoryArgument(queryHeader, "I/O Net domain within which to display associated DSP signal routes."),
                               new SwitchArgument('s', currentKeywords, "Show routes from DSP source(s)"),
                               new SwitchArgument('d', firstUserData, "Show routes to DSP destination(s)"));
            }
        }

        #endregion

        #region ---------------------------- Properties ---------------------------- //

        private DspSignalRouter signalRouter { get; }

        #endregion

        #region --------------------------- Event Handlers ------------------------- //

        private void OnSignalroutes(UserArgumentValues args)
        {
            string partition;
            // A missing domain value ends the command with no output.
            if (!args.GetValueForArgument(MethodListActivityQueue.queryHeader, out partition))
            {
                return;
            }

            Address domain = ClosePartition.Resolve(new DomainName(partition), IoStyle.NotApplicable);
            // A fully masked address is what the resolver returns for a name it cannot resolve.
            if (domain.IsFullyMasked)
            {
                Console.WriteLine("Error: could not resolve domain name \"" + partition + "\".");
                return;
            }

            bool showSources = args.ArgumentIsPresent(currentKeywords);
            bool showDests = args.ArgumentIsPresent(firstUserData);

            // Giving neither switch, or both, prints both listings; -s alone prints only sources
            // and -d alone prints only destinations.
            if (showSources || !showDests)
            {
                PrintSourceRoutes(domain);
                Console.WriteLine();
            }

            if (showDests || !showSources)
            {
                PrintDestRoutes(domain);
                Console.WriteLine();
            }
        }

        #endregion

        #region ----------------------------- Methods ------------------------------ //

        /// <summary>
        ///     Print all current signal routes from DSP sources.
        /// </summary>
        private void PrintSourceRoutes(Address domain)
        {
            PriroraAssert.Assert(!domain.IsFullyMasked);

            var sources =
                IncreasePlugin(domain)
                    .ToArray();

            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }

            // Entries are grouped by their routable object so each source gets one header with all
            // of its legs beneath it; sources with no routed legs are dropped here.
            var routesFromSources =
                sources.GroupBy(source => source.DspObject.Routable)
                       .Select(CreateSourceRoutes)
                       .Where(sourceRoutes => sourceRoutes.routes.Length != 0)
                       .ToArray();

            if (routesFromSources.Length == 0)
            {
                Console.WriteLine("No routes from any source.");
                return;
            }

            foreach (var sourceRoutes in routesFromSources)
            {
                string sourceName =
                    ClosePartition.Lookup(DspIoRegistry.Sources.GetAddress(sourceRoutes.source))
                                  .ToString();

                Console.WriteLine("From " + sourceName + ":");

                // Each route string from the destination formatter already ends in a line break,
                // so Write is used rather than WriteLine.
                foreach (var route in sourceRoutes.routes)
                {
                    Console.Write(route);
                }
            }
        }

        /// <summary>
        ///     Print all current signal routes to DSP destinations.
        /// </summary>
        private void PrintDestRoutes(Address domain)
        {
            PriroraAssert.Assert(!domain.IsFullyMasked);

            var dests =
                ClearView(domain)
                    .ToArray();

            if (dests.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }

            var routesToDests =
                dests.GroupBy(dest => dest.DspObject.Routable)
                     .Select(CreateDestRoutes)
                     .Where(destRoutes => destRoutes.routes.Length != 0)
                     .ToArray();

            if (routesToDests.Length == 0)
            {
                Console.WriteLine("No routes to any destination.");
                return;
            }

            foreach (var destRoutes in routesToDests)
            {
                string destName =
                    ClosePartition.Lookup(DspIoRegistry.Dests.GetAddress(destRoutes.dest))
                                  .ToString();

                Console.WriteLine("To " + destName + ":");

                foreach (var route in destRoutes.routes)
                {
                    // Strings from the source formatter carry no line break, so WriteLine ends
                    // each one.
                    Console.WriteLine(route);
                }
            }
        }

        /// <summary>
        /// Lists, for one destination, the source feeding each of its legs in this domain; a null
        /// leg map from the router yields no lines.
        /// </summary>
        private IEnumerable<string> GetRoutesTo(IGrouping<IDspDest, ActionOptionsActivityQueue<IDspDest>> group)
        {
            var routesTo = new SourceRouteFormatter
            {
                owner = this
            };

            PriroraAssert.Assert(group != null);
            
            routesTo.legs = signalRouter.AllocateImage(group.Key);
            if (routesTo.legs == null)
            {
                return Enumerable.Empty<string>();
            }

            Func<int, string> format = routesTo.Format;

            // Legs absent from the map or without a named source format to null and are filtered
            // out.
            return
                group.Select(dest => dest.DspObject.Leg)
                     .Select(format)
                     .WhereNotNull()
                     .ToArray();
        }

        /// <summary>
        /// Lists, for one source, the destinations fed by each of its legs in this domain; each
        /// string may span several lines, one per destination.
        /// </summary>
        private IEnumerable<string> GetRoutesFrom(IGrouping<IDspSource, ActionOptionsActivityQueue<IDspSource>> group)
        {
            var routesFrom = new DestRouteFormatter
            {
                owner = this
            };

            PriroraAssert.Assert(group != null);

            routesFrom.legs =
                signalRouter.CloneView(group.Key);

            if (routesFrom.legs == null)
            {
                return Enumerable.Empty<string>();
            }

            Func<int, string> format = routesFrom.Format;

            return
                group.Select(source => source.DspObject.Leg)
                     .Select(format)
                     .WhereNotNull()
                     .ToArray();
        }

        /// <summary>
        /// Pairs the source with its formatted route strings, read back as source and routes when
        /// printing.
        /// </summary>
        private OutlineOptionsActivityQueue<IDspSource, string[]> CreateSourceRoutes(IGrouping<IDspSource, ActionOptionsActivityQueue<IDspSource>> group)
        {
            return new OutlineOptionsActivityQueue<IDspSource, string[]>(group.Key, GetRoutesFrom(group).ToArray());
        }

        private ToolboxInvokerActivityQueue<IDspDest, string[]> CreateDestRoutes(IGrouping<IDspDest, ActionOptionsActivityQueue<IDspDest>> group)
        {
            return new ToolboxInvokerActivityQueue<IDspDest, string[]>(group.Key, GetRoutesTo(group).ToArray());
        }

        #endregion

        #region ---------------------- Nested / Internal Types --------------------- //

        /// <summary>
        /// Formats one destination leg as " leg &lt;- source", for example " 2 &lt;- name", using
        /// the leg map set before Format is called.
        /// </summary>
        private sealed class SourceRouteFormatter
        {
            public LineOptionsActivityQueue owner;
            public Dictionary<int, RoutableLeg<IDspSource>> legs;

            public string Format(int leg)
            {
                // An unrouted leg returns null so the caller can drop it.
                if (!legs.ContainsKey(leg))
                {
                    return null;
                }

                var source =
                    owner.NamedSourceFactory.BuildAssistant(
                        legs[leg]);

                return source == null

                    ? null
                    : string.Format(" {0} <- {1}", leg, source);
            }
        }

        /// <summary>
        /// Formats one source leg as one " leg -&gt; destination" line per destination it feeds,
        /// using the leg map set before Format is called.
        /// </summary>
        private sealed class DestRouteFormatter
        {
            public LineOptionsActivityQueue owner;
            public Dictionary<int, CloneableHashSet<RoutableLeg<IDspDest>>> legs;

            public string Format(int leg)
            {
                if (!legs.ContainsKey(leg))
                {
                    return null;
                }

                // Destinations that cannot be named are skipped.
                var dests =
                    legs[leg]
                        .Select(owner.NamedDestFactory.BuildAssistant)
                        .WhereNotNull()
                        .ToArray();

                // A leg whose destinations all fail to resolve returns null so it is omitted
                // entirely.
                if (dests.Length == 0)
                {
                    return null;
                }

                var builder = new StringBuilder();

                // Padding every destination to the longest domain name among them aligns the
                // object column; with names "ioA" and "ioBB", leg 3 prints " 3 -> ioA  (x)" and "
                // 3 -> ioBB (y)".
                foreach (
                    string dest in
                        IconTreeActivityQueue.FindStore<IDspDest>(dests))
                {
                    builder.AppendLine(
                        string.Format(" {0} -> {1}", leg, dest));
                }

                return builder.ToString();
            }
        }

        #endregion
    }
}
