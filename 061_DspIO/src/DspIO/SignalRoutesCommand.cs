/*
 * Implements the Signalroutes console command, which lists the DSP signal routes touching the
 * sources and destinations inside an I/O Net domain. Once the domain name resolves, the inherited
 * queries give the named source or destination legs under it. These legs are grouped by routable,
 * and for each group the DspSignalRouter is asked for that routable's leg map. Two small formatter
 * classes turn each queried leg into text, naming the routable on the far end through the other
 * factory. Groups with no text are dropped, and each remaining routable is printed as a header
 * followed by its route lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace DspIO
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class SignalRoutesCommand : DspIoQueryCommand
    {
        private readonly DspSignalRouter dspSignalRouter;

        internal SignalRoutesCommand(DspIoRegistry dspIoRegistry, DspSignalRouter dspSignalRouter)
            : base(dspIoRegistry)
        {
            this.dspSignalRouter = dspSignalRouter;
        }

        /// <summary>
        /// Unlike Routables, the domain name is mandatory here and there is no index form.
        /// </summary>
        public CmdBase Command
        {
            get { return new Cmd("Signalroutes", "Queries DSP signal routes.", Execute,
                new MandatoryArgument(DomainNameArgument, "I/O Net domain within which to display associated DSP signal routes."),
                new SwitchArgument('s', SourcesArgument, "Show routes from DSP source(s)"),
                new SwitchArgument('d', DestsArgument, "Show routes to DSP destination(s)")); }
        }

        private void Execute(UserArgumentValues arguments)
        {
            string domainNameString;
            // Without a domain name value the command ends silently.
            if (!arguments.GetValueForArgument(DspIoQueryCommand.DomainNameArgument, out domainNameString))
            {
                return;
            }

            Address address = DomainsManager.Resolve(new DomainName(domainNameString), RoutingAssignerArgs.IoStyle.EITHER);
            if (address.IsFullyMasked)
            {
                Console.WriteLine("Error: could not resolve domain name \"" + domainNameString + "\".");
                return;
            }

            bool showSources = arguments.ArgumentIsPresent(SourcesArgument);
            bool showDestinations = arguments.ArgumentIsPresent(DestsArgument);

            // Same switch rule as Routables: with neither switch both directions are shown. Each
            // section that is shown is followed by a blank line.
            if (showSources || !showDestinations)
            {
                ShowRoutesFromSources(address);
                Console.WriteLine();
            }
            if (showDestinations || !showSources)
            {
                ShowRoutesToDests(address);
                Console.WriteLine();
            }
        }

        private void ShowRoutesFromSources(Address address)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(!address.IsFullyMasked);

            var sources = GetSources(address).ToArray();
            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }

            // Grouping by routable gathers every leg of one source found in the domain, so the
            // router is asked once per source. Each group becomes its routable paired with its
            // route strings, and sources without any route are left out.
            var result = sources
                .GroupBy(entry => entry.DspObject.Routable)
                .Select(CreateSourceRoutes)
                .Where(pair => pair.routes.Length > 0)
                .ToArray();

            if (result.Length == 0)
            {
                Console.WriteLine("No routes from any source.");
                return;
            }

            foreach (var line in result)
            {
                // The header looks up the source's registered address as it is, without narrowing
                // it to a leg as the factory does.
                string sInfo = DomainsManager.Lookup(DspIoRegistry.Sources.GetAddress(line.source)).ToString();
                Console.WriteLine("From " + sInfo + ":");
                foreach (string route in line.routes)
                {
                    // Each route string already ends with a line break added by DestLegsFormatter,
                    // so Write adds none.
                    Console.Write(route);
                }
            }
        }

        private void ShowRoutesToDests(Address address)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(!address.IsFullyMasked);

            var destinations = GetDests(address).ToArray();
            if (destinations.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }

            // Same grouping as for sources, with one router query per destination routable.
            var result = destinations
                .GroupBy(entry => entry.DspObject.Routable)
                .Select(CreateDestRoutes)
                .Where(pair => pair.routes.Length > 0)
                .ToArray();
            
            if (result.Length == 0)
            {
                Console.WriteLine("No routes to any destination.");
                return;
            }

            foreach (var group in result)
            {
                string sInfo = DomainsManager.Lookup(DspIoRegistry.Dests.GetAddress(group.dest)).ToString();
                Console.WriteLine("To " + sInfo + ":");
                foreach (string route in group.routes)
                {
                    // Unlike the source side, each route string here is a single line without a
                    // break, so WriteLine is used.
                    Console.WriteLine(route);
                }
            }
        }

        /// <summary>
        /// For the destination routable, the router gives a map from its leg to the source leg
        /// feeding it, or null, which yields no routes. Only the legs in this group, those found in
        /// the queried domain, are looked up. Legs absent from the map, or whose source cannot be
        /// named, are dropped.
        /// </summary>
        private IEnumerable<string> GetRoutesToDest(IGrouping<IDspDest, NamedRoutable<IDspDest>> group)
        {
            SourceLegFormatter formatter = new SourceLegFormatter();
            formatter.owner = this;
            PriroraAssert.Assert(group != null);
            formatter.sourceLegs = dspSignalRouter.CopyCondition(group.Key);

            if (formatter.sourceLegs == null)
            {
                return Enumerable.Empty<string>();
            }

            return group
                .Select(entry => entry.DspObject.Leg)
                .Select(formatter.Format)
                .WhereNotNull()
                .ToArray();
        }

        /// <summary>
        /// Holds the map and the owning command so that Format can be passed to Select as a method
        /// group.
        /// </summary>
        private sealed class SourceLegFormatter
        {
            public Dictionary<int, RoutableLeg<IDspSource>> sourceLegs;
            public SignalRoutesCommand owner;

            internal string Format(int leg)
            {
                if (!sourceLegs.ContainsKey(leg))
                {
                    return null;
                }

                var source = owner.NamedSourceFactory.Create(sourceLegs[leg]);
                // Leg 3, fed by a source the factory can name, gives " 3 <- name (routable [leg
                // n])"; an unnamed source gives null.
                return source != null ? string.Format(" {0} <- {1}", leg, source) : null;
            }
        }

        /// <summary>
        /// Counterpart of GetRoutesToDest, except that the router's map goes from a source leg to
        /// the set of destination legs it feeds. One source leg can therefore give several lines.
        /// </summary>
        private IEnumerable<string> GetRoutesFromSource(IGrouping<IDspSource, NamedRoutable<IDspSource>> group)
        {
            DestLegsFormatter formatter = new DestLegsFormatter();
            formatter.owner = this;
            PriroraAssert.Assert(group != null);
            formatter.destLegs = dspSignalRouter.InsertEmulator(group.Key);

            if (formatter.destLegs == null)
            {
                return Enumerable.Empty<string>();
            }

            return group
                .Select(entry => entry.DspObject.Leg)
                .Select(formatter.Format)
                .WhereNotNull()
                .ToArray();
        }

        private sealed class DestLegsFormatter
        {
            public Dictionary<int, CloneableHashSet<RoutableLeg<IDspDest>>> destLegs;
            public SignalRoutesCommand owner;

            internal string Format(int leg)
            {
                if (!destLegs.ContainsKey(leg))
                {
                    return null;
                }

                // Each destination leg is named through the destination factory. If none can be
                // named, the leg gives null and the caller drops it.
                var dests = destLegs[leg].Select(owner.NamedDestFactory.Create);
                var goodDests = dests.WhereNotNull().ToArray();
                if (goodDests.Length == 0)
                {
                    return null;
                }

                System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                // Every string AddCommand yields becomes one line prefixed with the source leg.
                // For example, leg 1 feeding two named destinations returns two " 1 -> ..." lines,
                // each ending in a line break.
                foreach (var destStr in ActionLoaderDriveConverter.AddCommand<IDspDest>(goodDests))
                {
                    stringBuilder.AppendLine(string.Format(" {0} -> {1}", leg, destStr));
                }
                return stringBuilder.ToString();
            }
        }

        private PageStreamDriveConverter<PRIRORA.DspIO.IDspSource, string[]> CreateSourceRoutes(IGrouping<IDspSource, NamedRoutable<IDspSource>> group) 
        {
            // Pairs the source routable with its route strings; the printing loop reads them back
            // as source and routes.
            return new PageStreamDriveConverter<IDspSource, string[]>(group.Key, GetRoutesFromSource(group).ToArray());
        }

        private ProcessTableDriveConverter<PRIRORA.DspIO.IDspDest, string[]> CreateDestRoutes(IGrouping<IDspDest, NamedRoutable<IDspDest>> group)
        {
            // Pairs the destination routable with its route strings; the printing loop reads them
            // back as dest and routes.
            return new ProcessTableDriveConverter<IDspDest, string[]>(group.Key,
                GetRoutesToDest(group).ToArray());
        }
    }
}
