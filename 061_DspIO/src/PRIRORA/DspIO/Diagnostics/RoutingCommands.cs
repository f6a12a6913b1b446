/*
 * Provides a "Signalroutes" command that prints the DSP signal routes inside one I/O Net domain.
 * The handler resolves the domain name to an address, then lists routes out of each source, routes
 * into each destination, or both, depending on two switches. Each side fetches the domain's named
 * objects, groups them by their underlying routable, asks the signal router for that routable's
 * per-leg route map, and turns each leg that has a route into a display line. Destinations reached
 * from one source leg are column-aligned through Formatting.FormatEntireTable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.CmdInterp;

namespace PRIRORA.DspIO.Diagnostics
{
    // A command supplier class that registers commands related to DSP signal routing.
    class RoutingCommands : DspRoutableQueries
    {
        public RoutingCommands (DspIoRegistry reg, DspSignalRouter router) : base (reg)
        {
            m_Router = router;
        }

        /// <summary>
        /// Queried for per-leg route maps by both route-string builders below.
        /// </summary>
        private readonly DspSignalRouter m_Router;

        public CmdBase DomainRoutesCmd
        {
            get {
                // A new command object is built on every read, with one mandatory domain argument
                // and the -s and -d switches.
                return new Cmd ("Signalroutes", "Queries DSP signal routes.", CommandHandler,
                    new MandatoryArgument (domainName, "I/O Net domain within which to display associated DSP signal routes."),
                    new SwitchArgument ('s', sources, "Show routes from DSP source(s)"),
                    new SwitchArgument ('d', dests, "Show routes to DSP destination(s)"));
            }
        }
        
        private void CommandHandler (UserArgumentValues argVals)
        {
            string domName;
            // Without a domain value the handler prints nothing and returns.
            if (!argVals.GetValueForArgument (domainName, out domName))
                return;

            // Resolve the domain name.
            Address domAddr = DomainsManager.Resolve (new DomainName (domName), default (NetworkTypes.RoutingAssignerArgs.IoStyle));
            // The code treats a fully masked address as a failed resolution, so nothing is listed
            // for an unknown domain.
            if (domAddr.IsFullyMasked)
            {
                Console.WriteLine ("Error: could not resolve domain name \"{0}\".", domName);
                return;
            }

            var onlySources = argVals.ArgumentIsPresent (sources);
            var onlyDests = argVals.ArgumentIsPresent (dests);

            // Neither switch shows both lists; -s alone shows only sources; -d alone shows only
            // destinations; both switches show both lists.
            if (onlySources || !onlyDests)
            {
                ShowFromSources (domAddr);
                Console.WriteLine ();
            }

            if (onlyDests || !onlySources)
            {
                ShowToDests (domAddr);
                Console.WriteLine ();
            }
        }


        // Display DSP sources and the routes from each.
        private void ShowFromSources (Address domAddr)
        {
            PriroraAssert.Assert (!domAddr.IsFullyMasked);

            // Obtain the relevant DSP objects.
            var dspObjs = GetNamedSources (domAddr).ToArray ();
            if (dspObjs.Length == 0)
            {
                Console.WriteLine ("No sources.");
                return;
            }

            // Map DSP sources to the route strings from each source.
            var srcsAndRouteStrs = dspObjs
                .GroupBy (c => c.DspObject.Routable)
                .Select (grp => new { source = grp.Key, routes = GetRouteStringsFromSource (grp).ToArray () })
                .Where (fr => fr.routes.Length > 0)
                .ToArray ();

            // Groups with no route strings were filtered out above, so an empty array here means
            // sources exist but none has a route.
            if (srcsAndRouteStrs.Length == 0)
            {
                Console.WriteLine ("No routes from any source.");
                return;
            }

            foreach (var fr in srcsAndRouteStrs)
            {
                // Each group key is mapped back to its address and then to a domain name for the
                // heading.
                string srcName = DomainsManager.Lookup (DspIoRegistry.Sources.GetAddress (fr.source)).ToString ();
                Console.WriteLine ("From {0}:", srcName);
                // Write rather than WriteLine, because each string from GetRouteStringsFromSource
                // already ends with the line breaks added by AppendLine.
                foreach (string s in fr.routes)
                    Console.Write (s);
            }
        }

        private void ShowToDests (Address domAddr)
        {
            PriroraAssert.Assert (!domAddr.IsFullyMasked);

            // Obtain the relevant DSP objects.
            var dspObjs = GetNamedDests (domAddr).ToArray ();
            if (dspObjs.Length == 0)
            {
                Console.WriteLine ("No destinations.");
                return;
            }

            // Map DSP destinations to the route strings to each destination.
            var destsToRouteStrs = dspObjs
                .GroupBy (c => c.DspObject.Routable)
                .Select (grp => new { dest = grp.Key, routes = GetRouteStringsToDest (grp).ToArray () })
                .Where (fr => fr.routes.Length > 0)
                .ToArray ();

            if (destsToRouteStrs.Length == 0)
            {
                Console.WriteLine ("No routes to any destination.");
                return;
            }

           foreach (var fr in destsToRouteStrs)
            {
                string dstName = DomainsManager.Lookup (DspIoRegistry.Dests.GetAddress (fr.dest)).ToString ();
                Console.WriteLine ("To {0}:", dstName);
                foreach (string s in fr.routes)
                    Console.WriteLine (s);
            }
        }

        // Maps a DSP destination to a series of route strings to that destination from each source in a collection.
        private IEnumerable<string> GetRouteStringsToDest (IGrouping<IDspDest, NamedRoutable<IDspDest>> dst)
        {
            PriroraAssert.Assert (dst != null);
            // A null map is treated as having no routes and yields no lines.
            var sourcesByLeg = m_Router.GetRoutesIntoDest (dst.Key);
            if (sourcesByLeg == null)
                return Enumerable.Empty<string> ();

            // Each leg of the grouped destinations becomes at most one line; legs with no entry,
            // or whose source cannot be named, yield null and are dropped. ToArray runs the query
            // now rather than when the caller enumerates.
            return UtilsLib.EnumerableExtensions.WhereNotNull (dst
                .Select (c => c.DspObject.Leg)
                .Select (leg =>
                {
                    if (!sourcesByLeg.ContainsKey (leg))
                        return null;
                    // A destination leg maps to a single source here, whereas a source leg maps to
                    // a collection of destinations.
                    var namedSrc = NamedSourceFactory.Create (sourcesByLeg[leg]);
                    if (namedSrc != null)
                        return string.Format (" {0} <- {1}", leg, namedSrc);
                    return null;
                })).ToArray ();
        }

        // Maps a DSP source to a series of route strings from that source to each destination in a collection.
        private IEnumerable<string> GetRouteStringsFromSource (IGrouping<IDspSource, NamedRoutable<IDspSource>> src)
        {
            PriroraAssert.Assert (src != null);
            var destsByLeg = m_Router.GetRoutesFromSource (src.Key);
            if (destsByLeg == null)
                return Enumerable.Empty<string> ();

            return UtilsLib.EnumerableExtensions.WhereNotNull (src
                .Select (c => c.DspObject.Leg)
                .Select (leg =>
                {
                    if (!destsByLeg.ContainsKey (leg))
                        return null;
                    // Destinations that NamedDestFactory cannot name are dropped; if none remain,
                    // the leg yields no text.
                    var namedDests = UtilsLib.EnumerableExtensions.WhereNotNull (destsByLeg[leg]
                        .Select (NamedDestFactory.Create)).ToArray ();
                    if (namedDests.Length == 0)
                        return null;

                    var sb = new StringBuilder ();
                    // Names are padded to the longest name among this leg's destinations, so names
                    // "a" and "abc" give " L -> a   (x)" and " L -> abc (y)" for leg L.
                    foreach (string s in Formatting.FormatEntireTable (namedDests))
                        sb.AppendLine (string.Format (" {0} -> {1}", leg, s));
                    // One multi-line string per leg, with one line per destination.
                    return sb.ToString ();
                })).ToArray ();
        }
    }
}
