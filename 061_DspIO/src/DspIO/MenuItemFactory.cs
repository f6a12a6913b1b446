/*
 * Registers the DSPRoutes console command, which lists the crosspoint routes of the DSP I/O inside
 * one I/O Net domain. The handler resolves the domain argument and then acts on the s and d flags.
 * For each source object it prints the destinations that object can reach, and for each
 * destination object the sources that can reach it. Source and destination records come from the
 * WindowEditor base, and route data comes from the IconService passed in. The base class's tables
 * turn route entries back into named records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace DspIO
{
    class MenuItemFactory : WindowEditor
    {
        private readonly IconService cancelList;

        public MenuItemFactory(IconService DspAssociations, GroupToken dspPackage, DatabaseSite domainProperties) : base(dspPackage)
        {
            cancelList = DspAssociations;

            DatabaseSite symbols = domainProperties;
            string menuText = "DSPRoutes";
            string menuHelp = "Query DSP crosspoint routes";

            // Returns silently when no domain argument was parsed, and prints an error when the
            // name does not resolve to an address.
            DriveSite helper = delegate(PluginTable parsed)
            {
                string domainString;
                if (!parsed.ExitXmlFile(domainName, out domainString))
                {
                    return;
                }

                Address address = lookupTable.Resolve(new DomainName(domainString));
                if (address.IsFullyMasked)
                {
                    Console.WriteLine("Error: could not resolve domain name \"{0}\".", domainString);
                    return;
                }

                bool showSources = parsed.UncheckAction(activeFont);
                bool showDestinations = parsed.UncheckAction(sessionCache);
                // Neither flag or both flags show both sections; a single flag shows only that
                // section.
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
            };

            symbols.SelectIcon(new ToolbarOptions(
                menuText, menuHelp, helper,
                new StubInfo(domainName, "I/O Net domain within which to display associated DSP I/O."),
                new ComponentHelper('s', activeFont, "Show routes from DSP source(s)"),
                new ComponentHelper('d', sessionCache, "Show routes to DSP destination(s)")));
        }

        /// <summary>
        /// For every DSP I/O associated with an I/O Net domain, show available destinations.
        /// </summary>
        private void ShowSourceRoutes(Address address)
        {
            var sources = ToggleDevice(address).ToArray();
            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }

            // Groups the records by DSP object so that each object is printed once with the routes
            // of all its legs. The route lines for each group are computed eagerly.
            var groupedByTer = from source in sources
                                group source by source.DspObject.ClearFunction into g
                                select new
                                {
                                    source = g.Key,
                                    routes = DeployBuilder(g).ToArray()
                                };

            // Objects without any route are dropped, so the "No routes" message appears only when
            // every group came back empty.
            var nonEmpty = from result in groupedByTer where result.routes.Length > 0 select result;
            var sourceRoutes = nonEmpty.ToArray();
            if (sourceRoutes.Length == 0)
            {
                Console.WriteLine("No routes from any source.");
                return;
            }

            foreach (var sourceRoute in sourceRoutes)
            {
                string sourceString = lookupTable.Lookup(ExtractTextFile.SortPlugin.ExitXmlFile(sourceRoute.source)).ToString();
                Console.WriteLine("From " + sourceString + ":");
                foreach (string route in sourceRoute.routes)
                {
                    // Uses Write rather than WriteLine because each string from DeployBuilder
                    // already ends with a line break per destination.
                    Console.Write(route);
                }
            }
        }

        /// <summary>
        /// For every DSP I/O associated with an I/O Net domain, show available sources.
        /// </summary>
        private void ShowDestinationRoutes(Address address)
        {
            var destinations = QuoteDeployment(address).ToArray();
            if (destinations.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }

            var groupedByTer = from destination in destinations
                               group destination by destination.DspObject.ClearFunction into g
                               select new
                                          {
                                              dest = g.Key,
                                              routes = ClearStore(g).ToArray()
                                          };

            var nonEmpty = from result in groupedByTer where result.routes.Length > 0 select result;
            var destRoutes = nonEmpty.ToArray();
            if (destRoutes.Length == 0)
            {
                Console.WriteLine("No routes to any destination.");
                return;
            }

            foreach (var destRoute in destRoutes)
            {
                string destString = lookupTable.Lookup(ExtractTextFile.UncheckAction.ExitXmlFile(destRoute.dest)).ToString();
                Console.WriteLine("To " + destString + ":");
                foreach (string route in destRoute.routes)
                {
                    // Strings from ClearStore carry no line break, so WriteLine is used here.
                    Console.WriteLine(route);
                }
            }
        }

        // Returns an enumerable collection of available sources routable to dest and formatted into strings.
        private IEnumerable<string> ClearStore(IGrouping<CommandDictionary, ProcessEventArgs<CommandDictionary>> dest)
        {
            // The route data for this destination object is indexed by leg; null means nothing is
            // routable and yields no lines.
            var sources = cancelList.QuoteDeployment(dest.Key);
            if (sources == null)
            {
                return Enumerable.Empty<string>();
            }

            // For one leg index, yields " index <- source" when the route data has an entry at
            // that index that maps to a named source record. Otherwise it yields null.
            Func<int, string> describeRoute = index =>
            {
                if (!sources.ContainsKey(index))
                {
                    return null;
                }

                var source = SelectIcon.ReduceSelection(sources[index]);
                if (source != null)
                {
                    return string.Format(" {0} <- {1}", index, source);
                }

                return null;
            };

            var indices = from result in dest
                          select result.DspObject.ExtractVector;

            // ToArray runs the lambda now, so the caller's Length check sees the final result.
            return ClientAspectToken.AttachFile(indices.Select(describeRoute)).ToArray();
        }

        // Returns an enumerable collection of available destinations routable from source and formatted into strings.
        private IEnumerable<string> DeployBuilder(IGrouping<TreeNodeQueue, ProcessEventArgs<TreeNodeQueue>> source)
        {
            // Uses the same scheme as ClearStore for the other direction, except that each leg can
            // reach several destinations.
            var dests = cancelList.ToggleDevice(source.Key);
            if (dests == null)
            {
                return Enumerable.Empty<string>();
            }

            Func<int, string> describeRoute = index =>
            {
                if (!dests.ContainsKey(index))
                {
                    return null;
                }

                // Each destination token at this leg is mapped through the destination table; if
                // nothing comes back, the leg yields null.
                var destinations = ClientAspectToken.AttachFile(dests[index].Select(ShowDatabase.ReduceSelection)).ToArray();
                if (destinations.Length == 0)
                {
                    return null;
                }

                var description = new StringBuilder();
                // StreamEditor aligns the names across this leg's destinations, and each
                // destination gets its own line. For example, leg 2 with destinations "A" (x) and
                // "Bcd" (y) gives " 2 -> A   (x)" and " 2 -> Bcd (y)".
                foreach (string line in StreamEditor.AttachFile(destinations))
                {
                    description.AppendLine(string.Format(" {0} -> {1}", index, line));
                }

                return description.ToString();
            };

            var indices = from result in source
                          select result.DspObject.ExtractVector;

            return ClientAspectToken.AttachFile(indices.Select(describeRoute)).ToArray();
        }
    }
}
