/*
 * Provides a SIGNALROUTES console command that prints DSP signal routes inside one I/O Net domain.
 * ShowRoutes resolves the domain text to an address and then, depending on the -s and -d switches,
 * prints source routes, destination routes or both. Each side gathers the domain's objects, groups
 * them by their routable object, asks the router for that group's leg mappings and turns each
 * mapped leg into text. Groups that yield no text are dropped before the rest are printed under a
 * From or To heading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace DspIO
{
    class OutlineListMethodTree : CommandTypeMethodTree
    {
        /// <summary>
        /// Router queried for leg mappings; it is set once in the constructor.
        /// </summary>
        private readonly PRIRORA.DspIO.DspSignalRouter router;

        internal OutlineListMethodTree(PRIRORA.DspIO.DspIoRegistry registry, PRIRORA.DspIO.DspSignalRouter signalRouter) : base(registry)
        {
            this.router = signalRouter;
        }

        public CmdBase AllocateStore
        {
            get
            {
                return new Cmd
                (
                    "SIGNALROUTES", 
                    "Queries DSP signal routes.", 
                    ShowRoutes, 
                    new MandatoryArgument(outputCollection, "I/O Net domain within which to display associated DSP signal routes."),
                    new SwitchArgument('s', childWrapper, "Show routes from DSP source(s)"),
                    new SwitchArgument('d', previousLine, "Show routes to DSP destination(s)")
                );
            }
        }

        private void ShowRoutes(UserArgumentValues values)
        {
            string domainText;
            // A missing domain argument ends the command without printing anything.
            if (!values.GetValueForArgument(CommandTypeMethodTree.outputCollection, out domainText)) { return; }

            Address address = CopyConnection.Resolve(new DomainName(domainText), IoStyle.ZoomHandler);
            // A fully masked address means the domain name did not resolve, so nothing is listed.
            if (address.IsFullyMasked)
            {
                Console.WriteLine(@"Error: could not resolve domain name """ + domainText + @""".");
                return;
            }

            bool showSources = values.ArgumentIsPresent(childWrapper);
            bool showDests = values.ArgumentIsPresent(previousLine);

            // With no switch or both switches, both sections print; with -s alone only sources
            // print, and with -d alone only destinations.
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

        private void ShowSourceRoutes(Address address)
        {
            // Callers must have rejected unresolved addresses already, as ShowRoutes does.
            PriroraAssert.Assert(!address.IsFullyMasked);

            ActivityEventArgsMethodTree<IDspSource>[] sources = JoinView(address).ToArray();
            if (sources.Length == 0) { Console.WriteLine("No sources."); return; }

            // Objects sharing one routable become one group, and groups whose legs produce no text
            // are removed, so an empty result means nothing is routed.
            QueueOptionsMethodTree<IDspSource, string[]>[] routed = sources.GroupBy(s => s.DspObject.Routable).Select(ToSourceRoutes).Where(r => r.routes.Length != 0).ToArray();
            if (routed.Length == 0) { Console.WriteLine("No routes from any source."); return; }

            foreach (QueueOptionsMethodTree<IDspSource, string[]> m in routed)
            {
                // Appending "" turns a null lookup result into an empty name.
                string n = CopyConnection.Lookup(DspIoRegistry.Sources.GetAddress(m.source)) + "";
                Console.WriteLine("From " + n + ":");
                // Write rather than WriteLine, because each source string already ends with
                // AppendLine newlines.
                foreach (string u in m.routes) { Console.Write(u); }
            }
        }

        private void ShowDestRoutes(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked);

            ActivityEventArgsMethodTree<IDspDest>[] dests = DisableDirectory(address).ToArray();
            if (dests.Length == 0) { Console.WriteLine("No destinations."); return; }

            LineStreamMethodTree<IDspDest, string[]>[] routed = dests.GroupBy(d => d.DspObject.Routable).Select(ToDestRoutes).Where(r => r.routes.Length != 0).ToArray();
            if (routed.Length == 0) { Console.WriteLine("No routes to any destination."); return; }

            foreach (LineStreamMethodTree<IDspDest, string[]> m in routed)
            {
                string n = CopyConnection.Lookup(DspIoRegistry.Dests.GetAddress(m.dest)) + "";
                Console.WriteLine("To " + n + ":");
                // Destination strings carry no newline of their own, so WriteLine ends each one.
                foreach (string u in m.routes) { Console.WriteLine(u); }
            }
        }


        private IEnumerable<string> DescribeDestRoutes(IGrouping<IDspDest, ActivityEventArgsMethodTree<IDspDest>> group)
        {
            PriroraAssert.Assert(group != null);
            // The result maps each destination leg to a single source leg; null means the router
            // has no mapping for this destination.
            Dictionary<int, RoutableLeg<IDspSource>> sourceLegs = this.router.ReduceAddin(group.Key);
            if (sourceLegs == null) { return Enumerable.Empty<string>(); }

            Func<int, string> describe = leg =>
            {
                // An unmapped leg, or a source leg that cannot be rebuilt into a named object,
                // yields null and is filtered out below.
                if (!sourceLegs.ContainsKey(leg)) { return null; }
                ActivityEventArgsMethodTree<IDspSource> named = NamedSourceFactory.RebuildServer(sourceLegs[leg]);
                if (named != null) { return string.Format(" {0} <- {1}", leg, named); }
                return null;
            };
            // ToArray runs the lookups once, so the returned sequence does not query the router
            // again on each enumeration.
            return group.Select(d => d.DspObject.Leg).Select(describe).WhereNotNull().ToArray();
        }

        private IEnumerable<string> DescribeSourceRoutes(IGrouping<IDspSource, ActivityEventArgsMethodTree<IDspSource>> group)
        {
            PriroraAssert.Assert(group != null);
            // Each source leg may feed a set of destination legs, so one leg can expand to several
            // lines.
            Dictionary<int, CloneableHashSet<RoutableLeg<IDspDest>>> destLegs = this.router.OrderMenu(group.Key);
            if (destLegs == null) { return Enumerable.Empty<string>(); }

            Func<int, string> describe = leg =>
            {
                if (!destLegs.ContainsKey(leg)) { return null; }
                ActivityEventArgsMethodTree<IDspDest>[] named = destLegs[leg].Select(NamedDestFactory.RebuildServer).WhereNotNull().ToArray();
                if (named.Length == 0) { return null; }

                var text = new StringBuilder();
                // The names are padded to a common width, so each leg gives lines such as " 2 ->
                // name (object)", joined into one multi-line string.
                foreach (string line in SolutionAttributeMethodTree.PublishLine(named)) { text.AppendLine(string.Format(" {0} -> {1}", leg, line)); }
                return text.ToString();
            };
            return group.Select(s => s.DspObject.Leg).Select(describe).WhereNotNull().ToArray();
        }

        private QueueOptionsMethodTree<IDspSource, string[]> ToSourceRoutes(IGrouping<IDspSource, ActivityEventArgsMethodTree<IDspSource>> group)
        { return new QueueOptionsMethodTree<IDspSource, string[]>(group.Key, DescribeSourceRoutes(group).ToArray()); }

        private LineStreamMethodTree<IDspDest, string[]> ToDestRoutes(IGrouping<IDspDest, ActivityEventArgsMethodTree<IDspDest>> group)
        { return new LineStreamMethodTree<IDspDest, string[]>(group.Key, DescribeDestRoutes(group).ToArray()); }
    }
}
