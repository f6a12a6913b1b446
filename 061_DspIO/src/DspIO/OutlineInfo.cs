/*
 * Registers a console command that prints the DSP signal routes for the domain named in its
 * mandatory argument. OrderWindow resolves that name to an address and then calls NavigatePackage
 * for routes from sources, AddToolbar for routes to destinations, or both. Each of these takes the
 * items returned for the address and groups them by their routable object. It turns each group
 * into route lines through HideDisk and NavigateSymbol, or ListDirectory and InsertVector, using
 * the injected signal router. Groups with no lines are dropped, and the rest are printed under a
 * header.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DspIO
{
    using DspRoute = ConfigDesigner<IDspSource, string[]>;

    /// <summary>
    /// MEF exports this class as an ICommand so a composition container can import it.
    /// </summary>
    [Export(typeof(ICommand))]
    internal class OutlineInfo : ToolbarContext, ICommand
    {
        #region Fields

        /// <summary>
        /// Supplies the leg-number route maps for both source and destination objects.
        /// </summary>
        private readonly DspSignalRouter lastContainer;

        #endregion

        #region Constructors

        /// <summary>
        /// MEF calls this private constructor and injects the registry and router from the
        /// container.
        /// </summary>
        [ImportingConstructor]
        private OutlineInfo(DspIORegistry registry, DspSignalRouter signalRouter) : base(registry)
        {
            this.lastContainer = signalRouter;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Each read builds a new Cmd whose handler is OrderWindow; OrderWindow reads back the same
        /// argument keys.
        /// </summary>
        public CmdBase Cmd
        {
            get
            {
                return new Cmd(
                    "SIGNALROUTES",
                    "Queries DSP signal routes.",
                    new CmdArgsDelegate(this.OrderWindow),
                    new Argument[]
                    {
                        new MandatoryArgument(activeManager, "I/O Net domain within which to display associated DSP signal routes."),
                        new SwitchArgument('s', wrapperSet, "Show routes from DSP source(s)"),
                        new SwitchArgument('d', outputDisposed, "Show routes to DSP destination(s)")
                    });
            }
        }

        #endregion

        #region Methods

        private void OrderWindow(UserArgumentValues args)
        {
            string str;
            // Without a domain value, nothing is printed.
            if (!args.GetValueForArgument(activeManager, out str))
            {
                return;
            }
            Address assignment = AddDeployment.Resolve(new DomainName(str), RoutingAssignerArgs.IoStyle.None);
            // A fully masked address counts as a failure to resolve the name.
            if (assignment.IsFullyMasked)
            {
                Console.WriteLine(@"Error: could not resolve domain name ""{0}"".", str);
                return;
            }

            var from = args.ArgumentIsPresent(wrapperSet);
            var to = args.ArgumentIsPresent(outputDisposed);
            // -s alone prints only sources and -d alone prints only destinations; with neither or
            // both switches, both conditions hold, so both are printed, each followed by a blank
            // line.
            if (from || !to)
            {
                this.NavigatePackage(assignment);
                Console.WriteLine();
            }
            if (to || !from)
            {
                this.AddToolbar(assignment);
                Console.WriteLine();
            }
        }

        private void NavigatePackage(Address onlineAddress)
        {
            // Materialized so the emptiness check and the grouping work on the same items without
            // enumerating twice.
            var det = this.PrintCommand(onlineAddress).ToArray();
            if (det.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }

            // display routes
            var lineStyle = det.GroupBy(at => at.DspObject.Routable)
                .Select(HideDisk)
                .Where(s => s.routes.Length > 0)
                .ToArray();
            // Groups with empty route arrays were filtered out, so this message covers sources
            // that exist but have no routes.
            if (lineStyle.Length == 0)
            {
                Console.WriteLine("No routes from any source.");
                return;
            }
            foreach (DspRoute xy in lineStyle)
            {
                string sourceDomain = AddDeployment.Lookup(FindDrive.Sources.GetAddress(xy.source)).ToString();
                Console.WriteLine(@"From " + sourceDomain + @":");
                foreach (string route in xy.routes)
                {
                    // Write rather than WriteLine, because each route string from NavigateSymbol
                    // already ends with line breaks added by AppendLine.
                    Console.Write(route);
                }
            }
        }

        private void AddToolbar(Address pattern)
        {
            var det = this.RegisterAddin(pattern).ToArray();
            if (det.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }

            // display routes
            var lineStyle = det.GroupBy(at => at.DspObject.Routable)
                .Select(ListDirectory)
                .Where(s => s.routes.Length > 0)
                .ToArray();
            if (lineStyle.Length == 0)
            {
                Console.WriteLine("No routes to any destination.");
                return;
            }
            foreach (var xy in lineStyle)
            {
                string destDomain = AddDeployment.Lookup(FindDrive.Dests.GetAddress(xy.dest)).ToString();
                Console.WriteLine(@"To " + destDomain + @":");
                foreach (string route in xy.routes)
                {
                    // Destination lines carry no trailing newline, so WriteLine adds it.
                    Console.WriteLine(route);
                }
            }
        }

        /// <summary>
        /// For each of the array of dest I/O objects, resolve its route configuration,
        /// replacing DSP operation leg numbers with names where possible.
        /// </summary>
        /// <param name="destLines">dest objects by domain</param>
        /// <returns>list of descriptions of route configurations</returns>
        private IEnumerable<string> InsertVector(IGrouping<IDspDest, XmlFileEventArgs<IDspDest>> destLines)
        {
            // Maps each destination leg number to the source leg feeding it; a null map yields no
            // lines for this destination.
            Dictionary<int, RoutableLeg<IDspSource>> pipBuilder = this.lastContainer.SaveStore(destLines.Key);
            if (pipBuilder == null)
            {
                return Enumerable.Empty<string>();
            }

            // A leg missing from the map, or whose source converts to null, gives null, and
            // WhereNotNull removes it; a leg 3 fed by source S gives " 3 <- S".
            Func<int, string> buildLine = vector =>
            {
                if (!pipBuilder.ContainsKey(vector))
                {
                    return null;
                }
                var source = this.GenerateImage.ReplaceControl(pipBuilder[vector]);
                return source != null ? $" {vector} <- {source}" : null;
            };
            // Evaluated eagerly into an array rather than left as a deferred query over the
            // captured map.
            return destLines.Select(h => h.DspObject.Leg).Select(buildLine).WhereNotNull().ToArray();
        }

        private IEnumerable<string> NavigateSymbol(IGrouping<IDspSource, XmlFileEventArgs<IDspSource>> sourceLines)
        {
            // Maps each source leg number to a collection of destination legs, so one leg can fan
            // out to several destinations.
            var routes = this.lastContainer.NavigateCondition(sourceLines.Key);
            if (routes == null)
            {
                return Enumerable.Empty<string>();
            }

            Func<int, string> buildLine = vector =>
            {
                if (!routes.ContainsKey(vector))
                {
                    return null;
                }
                // Each destination leg is converted through DisposeRegistry, and targets that
                // convert to null are dropped.
                var destLines =
                    from t in routes[vector]
                    select this.DisposeRegistry.ReplaceControl(t) into dspObj
                    where dspObj != null
                    select dspObj;
                var destLinesArray = destLines.ToArray();
                if (destLinesArray.Length == 0)
                {
                    return null;
                }
                var sb2 = new StringBuilder();
                // Pads every domain name to the longest in the array so the parenthesised objects
                // line up: names "A" and "ABC" give "A   (obj)" and "ABC (obj)".
                foreach (string destLine in BuilderHelper.DisconnectNetwork(destLinesArray))
                {
                    sb2.AppendLine(string.Format(@" {0} -> {1}", vector, destLine));
                }
                return sb2.ToString();
            };
            // Yields one multi-line string per routed leg, with one line for each destination.
            return sourceLines.Select(a => a.DspObject.Leg).Select(buildLine).WhereNotNull().ToArray();
        }

        private DspRoute HideDisk(IGrouping<IDspSource, XmlFileEventArgs<IDspSource>> sourceLines)
        {
            // Pairs the source with its route lines; NavigatePackage later discards pairs whose
            // array is empty.
            return new DspRoute(sourceLines.Key, NavigateSymbol(sourceLines).ToArray());
        }

        private ClientScope<IDspDest, string[]> ListDirectory(IGrouping<IDspDest, XmlFileEventArgs<IDspDest>> destLines)
        {
            // Same pairing for a destination; AddToolbar discards pairs whose array is empty.
            return new ClientScope<IDspDest, string[]>(destLines.Key, this.InsertVector(destLines).ToArray());
        }

        #endregion
    }
}
