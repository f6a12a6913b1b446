/*
 * Implements a console command that lists DSP signal routes inside one I/O Net domain, either from
 * sources, to destinations, or both. ExecuteSignalRoutes resolves the domain argument to an
 * address and then calls PrintSourceRoutes and/or PrintDestRoutes. Each print method groups the
 * address's bindings by routable object and asks the shared signalRouter for that object's leg
 * map. It then turns every bound leg into text through a nested lookup class, which formats the
 * other end through the inherited NamedSourceFactory or NamedDestFactory. Objects that end up with
 * no described legs are dropped before printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace DspIO
{
    internal class ServerSerializerEditorSerializer : PartitionSiteEditorSerializer
    {
        /// <summary>
        /// Supplies the per-object leg maps: LoadAssistant for destinations and AllocateEditor for
        /// sources.
        /// </summary>
        private readonly DspSignalRouter signalRouter;

        internal ServerSerializerEditorSerializer(DspIoRegistry registry, DspSignalRouter router)
            : base(registry) =>
            signalRouter = router;

        /// <summary>
        /// A new Cmd is built on every read; parentUri, cancelAvailable and containerDisposed are
        /// inherited keys that ExecuteSignalRoutes uses again to read the parsed values.
        /// </summary>
        public CmdBase AllocateEditor => new Cmd("SIGNALROUTES", "Queries DSP signal routes.", ExecuteSignalRoutes,
                                                 new MandatoryArgument(parentUri,
                                                     "I/O Net domain within which to display associated DSP signal routes."),
                                                 new SwitchArgument('s', cancelAvailable,
                                                     "Show routes from DSP source(s)"),
                                                 new SwitchArgument('d', containerDisposed,
                                                     "Show routes to DSP destination(s)"));

        private void ExecuteSignalRoutes(UserArgumentValues args)
        {
            if (args.GetValueForArgument(parentUri, out var uri) == false)
            {
                return;
            }

            // Resolution failure is reported through a fully masked address rather than an
            // exception, hence the check below.
            var registry = ConnectDatabase.Resolve(new DomainName(uri), RoutingAssignerArgs.IoStyle.Input);
            if (registry.IsFullyMasked)
            {
                Console.WriteLine("Error: could not resolve domain name \"" + uri + "\".");
                return;
            }

            // The two switches combine so that giving neither prints both lists: -s alone prints
            // sources, -d alone prints destinations, and -s -d prints both.
            var sources = args.ArgumentIsPresent(cancelAvailable);
            var dests = args.ArgumentIsPresent(containerDisposed);
            if (sources || !dests)
            {
                PrintSourceRoutes(registry);
                Console.WriteLine();
            }

            if (dests || !sources)
            {
                PrintDestRoutes(registry);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// The caller must pass a resolved (not fully masked) address; each source gets a "From"
        /// header followed by its leg lines.
        /// </summary>
        private void PrintSourceRoutes(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked);
            var sourceBindings = CloseBookmark(address).ToArray();
            if (sourceBindings.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }

            // Bindings are grouped per routable source so that each source's leg map is fetched
            // once, and sources with no describable leg are left out.
            var routesPerSource = (from entry in sourceBindings
                                   group entry by entry.DspObject.Routable
                                   into grouping
                                   select CollectSourceRoutes(grouping)
                                   into source
                                   where source.routes.Length != 0
                                   select source).ToArray();

            if (routesPerSource.Length == 0)
            {
                Console.WriteLine("No routes from any source.");
                return;
            }

            foreach (var routes in routesPerSource)
            {
                var title = ConnectDatabase.Lookup(DspIoRegistry.Sources.GetAddress(routes.source)).ToString();
                Console.WriteLine("From " + title + ":");
                foreach (var text in routes.routes)
                {
                    // Write, not WriteLine, because each source text already ends in a line break
                    // and may span several lines.
                    Console.Write(text);
                }
            }
        }

        /// <summary>
        /// Mirrors PrintSourceRoutes for destinations; each destination gets a "To" header.
        /// </summary>
        private void PrintDestRoutes(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked);
            var sinkBindings = OrderTreeNode(address).ToArray();
            if (sinkBindings.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }

            var routesPerDest = (from entry in sinkBindings
                                 group entry by entry.DspObject.Routable
                                 into grouping
                                 select CollectDestRoutes(grouping)
                                 into dest
                                 where dest.routes.Length != 0
                                 select dest).ToArray();

            if (routesPerDest.Length == 0)
            {
                Console.WriteLine("No routes to any destination.");
                return;
            }

            foreach (var route in routesPerDest)
            {
                var title = ConnectDatabase.Lookup(DspIoRegistry.Dests.GetAddress(route.dest)).ToString();
                Console.WriteLine("To " + title + ":");
                foreach (var line in route.routes)
                {
                    // Destination lines carry no trailing line break, so WriteLine adds one,
                    // unlike the source branch.
                    Console.WriteLine(line);
                }
            }
        }

        /// <summary>
        /// Returns one line per bound leg of the grouped destination that has a resolvable source;
        /// a null leg map gives an empty sequence.
        /// </summary>
        private IEnumerable<string> DescribeDestRoutes(IGrouping<IDspDest, ProjectStreamEditorSerializer<IDspDest>> grouping)
        {
            var info = new DestRouteLookup
            {
                owner = this
            };

            PriroraAssert.Assert(grouping != null);
            info.legs = signalRouter.LoadAssistant(grouping.Key);
            if (info.legs == null)
            {
                return Enumerable.Empty<string>();
            }

            // The lookup object carries the leg map and owner into the query, and legs it cannot
            // describe come back as null and are filtered out.
            Func<int, string> func = info.Describe;

            return (from entry in grouping
                    select entry.DspObject.Leg
                    into i
                    select func(i)).WhereNotNull().ToArray();
        }

        private IEnumerable<string> DescribeSourceRoutes(IGrouping<IDspSource, ProjectStreamEditorSerializer<IDspSource>> grouping)
        {
            var info = new SourceRouteLookup
            {
                owner = this
            };

            PriroraAssert.Assert(grouping != null);
            // For sources each leg maps to a set of destination legs, since one source leg can
            // feed several destinations.
            info.legs = signalRouter.AllocateEditor(grouping.Key);
            if (info.legs == null)
            {
                return Enumerable.Empty<string>();
            }

            Func<int, string> func = info.Describe;

            return (from entry in grouping
                    select entry.DspObject.Leg
                    into i
                    select func(i)).WhereNotNull().ToArray();
        }

        /// <summary>
        /// Pairs the source with its eagerly materialised descriptions so the caller can test
        /// routes.Length.
        /// </summary>
        private ActivatorSettingsEditorSerializer<IDspSource, string[]> CollectSourceRoutes(IGrouping<IDspSource, ProjectStreamEditorSerializer<IDspSource>> grouping) =>
            new ActivatorSettingsEditorSerializer<IDspSource, string[]>(grouping.Key, DescribeSourceRoutes(grouping).ToArray());

        private ControlServiceEditorSerializer<IDspDest, string[]> CollectDestRoutes(IGrouping<IDspDest, ProjectStreamEditorSerializer<IDspDest>> grouping) =>
            new ControlServiceEditorSerializer<IDspDest, string[]>(grouping.Key, DescribeDestRoutes(grouping).ToArray());

        /// <summary>
        /// Holds one destination's leg map while its legs are described.
        /// </summary>
        private sealed class DestRouteLookup
        {
            public Dictionary<int, RoutableLeg<IDspSource>> legs;
            public ServerSerializerEditorSerializer owner;

            /// <summary>
            /// For example, leg 2 wired to a source that the factory formats as "X" gives " 2 &lt;-
            /// X"; an unmapped leg or a source the factory cannot format gives null.
            /// </summary>
            internal string Describe(int leg)
            {
                if (!legs.ContainsKey(leg))
                {
                    return null;
                }

                var dspSourceSerializer = owner.NamedSourceFactory.PublishSelection(legs[leg]);
                return dspSourceSerializer == null ? null : $" {leg} <- {dspSourceSerializer}";
            }
        }

        /// <summary>
        /// Holds one source's leg-to-destination-set map while its legs are described.
        /// </summary>
        private sealed class SourceRouteLookup
        {
            public Dictionary<int, CloneableHashSet<RoutableLeg<IDspDest>>> legs;
            public ServerSerializerEditorSerializer owner;

            /// <summary>
            /// Returns a block of newline-terminated lines, one per formatted destination, or null
            /// when the leg is unmapped or no destination could be formatted.
            /// </summary>
            internal string Describe(int leg)
            {
                if (!legs.ContainsKey(leg))
                {
                    return null;
                }

                // Destinations that the factory cannot format are dropped, so the block may list
                // fewer than the set holds.
                var serializers = legs[leg]
                                      .Select(owner.NamedDestFactory.PublishSelection)
                                      .WhereNotNull()
                                      .ToArray();

                if (serializers.Length == 0)
                {
                    return null;
                }

                var builder = new System.Text.StringBuilder();
                // Formatting all destinations together pads their domain names to a common width,
                // so the object names line up in a column.
                foreach (var line in StubDictionaryEditorSerializer.ReplaceBuilder(serializers))
                {
                    builder.AppendLine($" {leg} -> {line}");
                }

                return builder.ToString();
            }
        }
    }
}
