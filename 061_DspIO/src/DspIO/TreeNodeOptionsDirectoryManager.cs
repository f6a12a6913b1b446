/*
 * Implements a SIGNALROUTES console command that prints the DSP signal routes for one I/O Net
 * domain, grouped by source, by destination, or both. The handler resolves the domain to an
 * address. The show methods then fetch the resources for that address, group them by their
 * routable object, and pair each group with route lines built from the signal router's leg maps.
 * Groups that yield no lines are dropped before printing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;

namespace DspIO
{
	class TreeNodeOptionsDirectoryManager : PartitionSetDirectoryManager
	{
		/// <summary>
		/// Supplies the per-source and per-destination leg maps that the format methods read; it is
		/// set once at construction.
		/// </summary>
		private readonly DspSignalRouter	signalRouter;



        internal TreeNodeOptionsDirectoryManager (DspIoRegistry registry, DspSignalRouter signalRouter)
            : base (registry)
        {
			this.signalRouter = signalRouter;
		}






		/// <summary>
		/// Builds a fresh command object on every read, binding the mandatory domain argument and
		/// the -s and -d switches to ExecuteSignalRoutes under the same argument keys the handler
		/// queries.
		/// </summary>
		public CmdBase RemoveTeltanex
		{
			get
			{
				return
					new Cmd (
						"SIGNALROUTES",
						"Queries DSP signal routes.",
						this.ExecuteSignalRoutes,
						new MandatoryArgument (
							captionID,
							"I/O Net domain within which to display associated DSP signal routes.",
							new object [0]),
						new SwitchArgument (
							's',
							firstAddress,
							"Show routes from DSP source(s)",
							new object [0]),
						new SwitchArgument (
							'd',
							rootLog,
							"Show routes to DSP destination(s)",
							new object[0]));
			}
		}






		private void ExecuteSignalRoutes (UserArgumentValues args)
		{
            // Returns silently when the domain argument has no value, whereas a name that does not
            // resolve is reported below.
            if (!args.GetValueForArgument (TreeNodeOptionsDirectoryManager.captionID, out string domainText))
                return;

            var domain	=	new DomainName (domainText);
            var address = ShowSymbol.Resolve (domain, RoutingAssignerArgs.IoStyle.UserFriendly);

			if (address.IsFullyMasked) {
				Console.WriteLine ("Error: could not resolve domain name \"{0}\".", domainText);

				return;
			}

			var flags = new
			{
				Source = args.ArgumentIsPresent (firstAddress),
				Dest = args.ArgumentIsPresent (rootLog),
			};

			// Each section runs when its own switch is given or the other switch is absent: with
			// no switches both print, and with only -s the second test is false || !true, so only
			// sources print.
			if (flags.Source || !flags.Dest) {
				this.ShowSourceRoutes (address);

				Console.WriteLine ();
			}

			if (flags.Dest || !flags.Source) {
				this.ShowDestinationRoutes (address);

				Console.WriteLine ();
			}
		}






		void ShowSourceRoutes (Address address)
		{
			PriroraAssert.Assert (!address.IsFullyMasked);

            // Materialising once lets the empty check and the grouping walk the same snapshot.
            var sources = DeployMenu (address).ToArray ();

            if (sources.Length == 0) {
                Console.WriteLine ("No sources.");

                return;
            }

            // Grouping by the routable object collects every resource sharing one source, so each
            // source heading prints once.
            var sourceQueues =
                from source in sources
                group source by source.DspObject.Routable into sourceQueue
                select this.CreateSourceRoutes (sourceQueue);

            var nonEmptySourceQueues = sourceQueues.Where (q => q.routes.Length > 0).ToArray ();

            if (nonEmptySourceQueues.Length == 0) {
                Console.WriteLine ("No routes from any source.");

                return;
            }

            foreach (var sourceQueue in nonEmptySourceQueues) {
                var sourceName = ShowSymbol.Lookup (DspIoRegistry.Sources.GetAddress (sourceQueue.source));

                Console.WriteLine ("From {0}:", sourceName);

                // Each source route string already ends with line breaks from AppendLine, hence
                // Write rather than WriteLine.
                foreach (var route in sourceQueue.routes)
                    Console.Write (route);
            }
		}






		void ShowDestinationRoutes (Address address)
		{
			PriroraAssert.Assert (!address.IsFullyMasked);

            var dests = PublishPartition (address).ToArray ();

            if (dests.Length == 0) {
                Console.WriteLine ("No destinations.");

                return;
            }

            var destinations =
                from dest in dests
                group dest by dest.DspObject.Routable into destGroup
                select this.CreateDestinationRoutes (destGroup);

            var nonEmptyDestinations = destinations.Where (d => d.routes.Length > 0).ToArray ();

            if (nonEmptyDestinations.Length == 0) {
                Console.WriteLine ("No routes to any destination.");

                return;
            }

            foreach (var destination in nonEmptyDestinations) {
                var destName = ShowSymbol.Lookup (DspIoRegistry.Dests.GetAddress (destination.dest));

                Console.WriteLine ("To {0}:", destName);

                // Destination route strings are single lines without a terminator, hence
                // WriteLine.
                foreach (var quote in destination.routes)
                    Console.WriteLine (quote);
            }
		}






		private IEnumerable<string> FormatDestinationRoutes (IGrouping<IDspDest, MenuQueueDirectoryManager<IDspDest>> destGroup)
		{
			PriroraAssert.Assert (destGroup != null);

			// A null map from the router yields no lines rather than an error.
			var	sourceLegs	=	this.signalRouter.UncheckQueue (destGroup.Key);

			if (sourceLegs == null)
				return Enumerable.Empty <string> ();

			// Returns null when the map lacks the leg's path id or ConnectToolbox gives null, so
			// WhereNotNull drops that leg; path 3 mapped to a named source gives " 3 <- name".
			Func <int, string> selector =
				pathId =>
				{
					if (!sourceLegs.ContainsKey (pathId))
						return null;

					var sourceName	=	this.NamedSourceFactory.ConnectToolbox (sourceLegs [pathId]);

					return sourceName == null ? null : string.Format (" {0} <- {1}", pathId, sourceName);
				};

			return
				destGroup
					.Select (mapManager => mapManager.DspObject.Leg)
					.Select (selector)
					.WhereNotNull ()
					.ToArray ();
		}






        private IEnumerable<string> FormatSourceRoutes (IGrouping <IDspSource, MenuQueueDirectoryManager <IDspSource>> sourceGroup)
        {
            PriroraAssert.Assert (sourceGroup != null);

            var     destLegs    =   this.signalRouter.RemoveTeltanex (sourceGroup.Key);

            if (destLegs == null)
                return Enumerable.Empty <string> ();

            Func <int, string>  selector    =
                pathId =>
                {
                    if (!destLegs.ContainsKey (pathId))
                        return null;

                    // One path id can lead to several destinations; those that ConnectToolbox maps
                    // to null are dropped, and a path left with none produces no entry.
                    var resultArray =
                            destLegs [pathId]
                                .Select (this.NamedDestFactory.ConnectToolbox)
                                .WhereNotNull ()
                                .ToArray ();

                    if (resultArray.Length == 0)
                        return null;

                    var result  = new StringBuilder ();

                    // ReplaceDomain pads the names to the longest among this path's destinations
                    // so the objects line up; each destination gets its own line, joined into one
                    // entry per path.
                    foreach (var resource in MemoryResolverDirectoryManager.ReplaceDomain<IDspDest> (resultArray))
                        result.AppendLine (string.Format (" {0} -> {1}", pathId, resource));

                    return result.ToString ();
                };

            return
                sourceGroup
                    .Select (mapManager => mapManager.DspObject.Leg)
                    .Select (selector)
                    .WhereNotNull ()
                    .ToArray ();
        }






        /// <summary>
        /// Pairs the source with its route lines; ShowSourceRoutes filters out pairs whose array is
        /// empty.
        /// </summary>
        private ImageStackDirectoryManager <IDspSource, string[]> CreateSourceRoutes (IGrouping <IDspSource, MenuQueueDirectoryManager <IDspSource>> sourceGroup)
		{
			return new ImageStackDirectoryManager <IDspSource, string[]> (
				sourceGroup.Key,
				this.FormatSourceRoutes (sourceGroup).ToArray ());
		}






		/// <summary>
		/// Pairs the destination with its route lines; ShowDestinationRoutes filters out pairs
		/// whose array is empty.
		/// </summary>
		private OptionsListDirectoryManager <IDspDest, string[]> CreateDestinationRoutes (IGrouping <IDspDest, MenuQueueDirectoryManager <IDspDest>> destGroup)
		{
			return new OptionsListDirectoryManager <IDspDest, string[]> (
				destGroup.Key,
				this.FormatDestinationRoutes (destGroup).ToArray ());
		}
    }
}
