/*
 * Implements a console command that lists DSP signal routes for an I/O Net domain, from its
 * sources, to its destinations, or both. The command handler resolves the domain to an address and
 * collects entries for it. It groups the entries by routable object and asks the signal router for
 * leg mappings. Each group becomes a list of text lines, and groups with no lines are dropped
 * before printing. ActivityInvokerDatabaseEditor pads destination names to one shared width so
 * that the names line up in columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.DspIO;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;

// ReSharper disable once CheckNamespace

namespace DspIO
{
    internal class GroupDictionaryDatabaseEditor : ClientEventArgsDatabaseEditor
    {
        /// <summary>
        /// Supplies the leg mappings for both directions, keyed by source or destination object.
        /// </summary>
        private readonly DspSignalRouter signalRouter;

        internal GroupDictionaryDatabaseEditor(DspIoRegistry registry, DspSignalRouter router) : base(registry)
        {
            signalRouter = router;
        }

        /// <summary>
        /// Each read builds a new SIGNALROUTES command: one mandatory domain argument plus the -s
        /// and -d switches, which are handled by ShowSignalRoutes.
        /// </summary>
        public CmdBase DisconnectToolbox
        {
            // ReSharper disable once ExplicitCallerInfoArgument
            get
            {
                return new Cmd("SIGNALROUTES", "Queries DSP signal routes.", ShowSignalRoutes,
                    new Argument[]
                    {
                        new MandatoryArgument(outputID, "I/O Net domain within which to display associated DSP signal routes."),
                        new SwitchArgument('s', firstLog, "Show routes from DSP source(s)"),
                        new SwitchArgument('d', timerHandle, "Show routes to DSP destination(s)")
                    });
            }
        }

        private void ShowSignalRoutes(UserArgumentValues args)
        {
            String domainName;
            // If the domain argument yields no value, the handler returns without printing
            // anything.
            if (!args.GetValueForArgument(ClientEventArgsDatabaseEditor.outputID, out domainName))
            {
                return;
            }
            var address = TestEmulator.Resolve(new DomainName(domainName), RoutingAssignerArgs.IoStyle.Addressable);
            // A fully masked address means the name did not resolve, so both listings are skipped.
            if (address.IsFullyMasked)
            {
                Console.WriteLine("Error: could not resolve domain name \"{0}\".", domainName);
                return;
            }

            var showSources = args.ArgumentIsPresent(firstLog);
            var showDests = args.ArgumentIsPresent(timerHandle);

            // With neither switch both listings print, as they do with both switches. -s alone
            // prints only sources, and -d alone prints only destinations.
            if (showSources || !showDests)
            {
                ShowSourceRoutes(address);
                Console.WriteLine();
            }

            if (showDests || !showSources)
            {
                ShowDestRoutes(address);
                Console.WriteLine();
            }
        }

        /// <summary>
        /// The caller must pass a resolved address, which the assertion checks.
        /// </summary>
        private void ShowSourceRoutes(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked);

            var sources = ExtractBuilder(address)
                .ToArray();
            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }

            // Grouping by routable object collapses several entries for one object into a single
            // group, and each entry adds its own leg. Groups whose lines are all filtered out are
            // removed, so the empty message below covers both an empty route map and legs that
            // match nothing.
            var sourceRoutes = sources.GroupBy(entry => entry.DspObject.Routable)
                .Select(ToSourceRoutes)
                .Where(entry => entry.routes.Length != 0)
                .ToArray();
            if (sourceRoutes.Length == 0)
            {
                Console.WriteLine("No routes from any source.");
                return;
            }

            foreach (var sourceRoute in sourceRoutes)
            {
                var domain = TestEmulator.Lookup(DspIoRegistry.Sources.GetAddress(sourceRoute.source));
                var name = domain.ToString();
                Console.WriteLine("From {0}:", name);
                foreach (var route in sourceRoute.routes)
                {
                    // Write rather than WriteLine, because each source route string may hold
                    // several lines, each already ending in a newline from AppendLine.
                    Console.Write(route);
                }
            }
        }

        private void ShowDestRoutes(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked);

            var dests = CloneQueue(address)
                .ToArray();
            if (dests.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }

            var destRoutes = dests.GroupBy(entry => entry.DspObject.Routable)
                .Select(ToDestRoutes)
                .Where(entry => entry.routes.Length != 0)
                .ToArray();
            if (destRoutes.Length == 0)
            {
                Console.WriteLine("No routes to any destination.");
                return;
            }

            foreach (var destRoute in destRoutes)
            {
                var domain = TestEmulator.Lookup(DspIoRegistry.Dests.GetAddress(destRoute.dest));
                var name = domain.ToString();
                Console.WriteLine("To {0}:", name);
                foreach (var route in destRoute.routes)
                {
                    // Each destination route is a single line with no newline of its own, so
                    // WriteLine ends it.
                    Console.WriteLine(route);
                }
            }
        }

        /// <summary>
        /// Returns one " leg &lt;- source" line for each entry whose leg appears in the router's
        /// map and whose source resolves to a name. Entries that fail either test are skipped.
        /// </summary>
        private IEnumerable<string> GetDestRouteLines(IGrouping<IDspDest, PackageScopeDatabaseEditor<IDspDest>> group)
        {
            PriroraAssert.Assert(group != null);
            var sourceLegs = signalRouter.SaveTreeNode(group.Key);
            // A null map from the router means this destination has no routes, so it yields no
            // lines.
            if (sourceLegs == null)
            {
                return Enumerable.Empty<string>();
            }

            Func<int, string> describeLeg = leg =>
            {
                if (!sourceLegs.ContainsKey(leg))
                {
                    return null;
                }

                var source = NamedSourceFactory.EnableQueue(sourceLegs[leg]);
                // Legs whose source does not resolve give null, and WhereNotNull removes them
                // below.
                return source != null ? string.Format(" {0} <- {1}", leg, source) : null;
            };
            return group.Select(entry => entry.DspObject)
                .Select(dspObject => dspObject.Leg)
                .Select(describeLeg)
                .WhereNotNull()
                .ToArray();
        }

        /// <summary>
        /// Mirrors GetDestRouteLines, but one leg may feed several destinations, so each leg yields
        /// one multi-line string.
        /// </summary>
        private IEnumerable<string> GetSourceRouteLines(IGrouping<IDspSource, PackageScopeDatabaseEditor<IDspSource>> group)
        {
            PriroraAssert.Assert(group != null);
            var destLegs = signalRouter.GenerateStore(group.Key);
            if (destLegs == null)
            {
                return Enumerable.Empty<string>();
            }

            Func<int, string> describeLeg = leg =>
            {
                if (!destLegs.ContainsKey(leg))
                {
                    return null;
                }

                // Unnamed destinations are dropped, and a leg left with none produces no output.
                var dests = destLegs[leg].Select(NamedDestFactory.EnableQueue)
                    .WhereNotNull()
                    .ToArray();
                if (dests.Length == 0)
                {
                    return null;
                }

                var builder = new StringBuilder();
                // The shared formatter pads every destination name to the longest one. For leg 2
                // feeding "a.x" and "a.long", the lines are " 2 -> a.x    (obj)" and " 2 -> a.long
                // (obj)".
                foreach (var line in ActivityInvokerDatabaseEditor.ExtractControl(dests))
                {
                    builder.AppendLine(string.Format(" {0} -> {1}", leg, line));
                }

                return builder.ToString();
            };
            return group.Select(entry => entry.DspObject)
                .Select(dspObject => dspObject.Leg)
                .Select(describeLeg)
                .WhereNotNull()
                .ToArray();
        }

        /// <summary>
        /// Pairs the source with its lines. The routes field is what the caller filters on and
        /// prints.
        /// </summary>
        private TextFileCollectionDatabaseEditor<IDspSource, string[]> ToSourceRoutes(IGrouping<IDspSource, PackageScopeDatabaseEditor<IDspSource>> group)
        {
            return new TextFileCollectionDatabaseEditor<IDspSource, string[]>(group.Key, GetSourceRouteLines(group).ToArray());
        }

        private NetworkDesignerDatabaseEditor<IDspDest, string[]> ToDestRoutes(IGrouping<IDspDest, PackageScopeDatabaseEditor<IDspDest>> group)
        {
            return new NetworkDesignerDatabaseEditor<IDspDest, string[]>(group.Key, GetDestRouteLines(group).ToArray());
        }
    }

    /// <summary>
    /// Formats named DSP entries as "name padding (object)", with names left-justified to the width
    /// held in Justification.
    /// </summary>
    internal class ActivityInvokerDatabaseEditor
    {
        private UInt16 justification;

        public UInt16 Justification { get => justification; set => justification = value; }

        public string ExtractControl<TDspObject>(PackageScopeDatabaseEditor<TDspObject> entry) where TDspObject : class, IRoutable
        {
            var name = entry.DomainName.ToString();
            // The subtraction is done in int, so a name as long as or longer than Justification
            // gets no padding. For example, width 7 with name "io.a" (length 4) adds 3 spaces.
            var padLength = Justification - name.Length;
            var padding = padLength > 0 ?new String(' ', padLength ) : string.Empty;
            return string.Format("{0}{1} ({2})", name, padding, entry.DspObject);
        }

        public static IEnumerable<string> ExtractControl<TDspObject>(IList<PackageScopeDatabaseEditor<TDspObject>> entries)
            where TDspObject : class, IRoutable
        {
            PriroraAssert.Assert(entries != null);
            PriroraAssert.Assert(PriroraAssert.ForAll(entries, entry => entry != null));

            // The width comes from the longest domain name among all entries, so every line shares
            // one column.
            var longestName = entries.Select(entry => entry.DomainName.ToString())
                .Longest();
            
            var formatter = new ActivityInvokerDatabaseEditor {Justification = (ushort) longestName.Length};
            // The lines are produced lazily; each one is formatted only when the result is
            // enumerated.
            return entries.Select(formatter.ExtractControl);
        }
    }
}
