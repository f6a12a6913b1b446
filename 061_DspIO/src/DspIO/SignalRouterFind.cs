/*
 * Provides a console command that lists DSP signal routes inside one resolved I/O net domain:
 * routes from sources, routes to destinations, or both. ShowRoutes reads the mandatory domain
 * argument and the two switches, then calls ShowSourceRoutes and/or ShowDestRoutes. Each of these
 * groups the domain's objects by their routable key and asks the injected router for that key's
 * per-leg path map. It turns each leg into text, drops keys with no text, and prints a heading per
 * key with its lines. RouteTable pads destination names to the longest one so the source listings
 * line up.
 */
using PRIRORA.DspIO.Diagnostics;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace DspIO
{
	[Export(typeof(ICommand))]
	internal class SignalRouterFind : MenuItemEditor, ICommand
	{
		/// <summary>
		/// Injected through the importing constructor; supplies the per-leg path maps read in
		/// SourceRoutesAt and DestRoutesAt.
		/// </summary>
		private readonly DspSignalRouter router;

		[ImportingConstructor]
		SignalRouterFind(DspIORegistry registry, DspSignalRouter signalRouter) : base(registry) 
		{
			router = signalRouter;
		}

		public CmdBase Cmd
		{
			get
			{
				// A new command object is built on every get. The domain argument is mandatory,
				// and -s and -d pick the sections to show.
				return new Cmd(
					"SIGNALROUTES",
					"Queries DSP signal routes.",
					ShowRoutes,
					new MandatoryArgument(previousKeywords, "I/O Net domain within which to display associated DSP signal routes."),
					new SwitchArgument('s', urlInstance, "Show routes from DSP source(s)"),
					new SwitchArgument('d', generatorCache, "Show routes to DSP destination(s)"));
			}
		}

		void ShowRoutes(UserArgumentValues args)
		{
			string domainName;

			// A missing domain argument ends the command without output.
			if (!args.GetValueForArgument(MenuItemEditor.previousKeywords, out domainName)) return;

			var domain = new DomainName(domainName).Resolve();

			// A fully masked resolution counts as a failed lookup, so nothing is listed.
			if (domain.IsFullyMasked)
			{
				Console.WriteLine("Error: could not resolve domain name \"{0}\".", domainName);
				return;
			}

			var showSources = args.ArgumentIsPresent(urlInstance);
			var showDests = args.ArgumentIsPresent(generatorCache);

			// With neither switch both sections print; -s alone prints only sources, -d alone only
			// destinations, and both switches print both.
			if (showSources || !showDests)
			{
				ShowSourceRoutes(domain);
				Console.WriteLine();
			}

			if (showDests || !showSources)
			{
				ShowDestRoutes(domain);
				Console.WriteLine();
			}
		}


		void ShowSourceRoutes(Address domain)
		{
			// An empty result prints a message and skips grouping.
			var sources = DisposeIcon(domain).ToArray();

			if (sources.Length == 0)
			{
				Console.WriteLine("No sources.");
				return;
			}

			// Grouping by the routable key means the router is queried once per key rather than
			// once per leg.
			var possibleSourceRoutes = (from source in sources
			                            group source by source.DspObject.Routable
			                            into sourceGroup
			                            select SummarizeSourceRoutes(sourceGroup)).ToArray();

			// Keys whose summary holds no route strings are dropped. If none remain, a single
			// message replaces the per-key output.
			var actualSourceRoutes = (from sourceRoute in possibleSourceRoutes
			                          where sourceRoute.routes.Length > 0
			                          select sourceRoute).ToArray();

			if (actualSourceRoutes.Length == 0)
			{
				Console.WriteLine("No routes from any source.");
				return;
			}

			foreach (var sourceRoute in actualSourceRoutes)
			{
				var sourceAddress = ResolveDomain.Sources.GetAddress(sourceRoute.source).Lookup().ToString();

				Console.WriteLine("From {0}:", sourceAddress);

				foreach (var route in sourceRoute.routes)
				{
					// Write rather than WriteLine, because each source route string already ends
					// with the line breaks added by AppendLine.
					Console.Write(route);
				}
			}
		}


		void ShowDestRoutes(Address domain)
		{
			var dests = UncheckFunction(domain).ToArray();

			if (dests.Length == 0)
			{
				Console.WriteLine("No destinations.");
				return;
			}

			var possibleDestRoutes = (from dest in dests
			                          group dest by dest.DspObject.Routable
			                          into destGroup
			                          select SummarizeDestRoutes(destGroup)).ToArray();

			var actualDestRoutes = (from sourceRoute in possibleDestRoutes
			                        where sourceRoute.routes.Length > 0
			                        select sourceRoute).ToArray();

			if (actualDestRoutes.Length == 0)
			{
				Console.WriteLine("No routes to any destination.");
				return;
			}

			foreach (var destRoute in actualDestRoutes)
			{
				var destAddress = ResolveDomain.Dests.GetAddress(destRoute.dest).Lookup().ToString();

				Console.WriteLine("To {0}:", destAddress);

				foreach (var route in destRoute.routes)
				{
					// Destination route strings carry no trailing newline, so WriteLine supplies
					// one.
					Console.WriteLine(route);
				}
			}
		}


		IEnumerable<string> DestRoutesAt(IGrouping<IDspDest, AspectList<IDspDest>> destGroup)
		{
			// A null map means the key has no routes, so an empty sequence is returned.
			var pathDictionary = router.FindCondition(destGroup.Key);
			if (pathDictionary == null) return Enumerable.Empty<string>();

			// Returns null for a leg absent from the map or whose source fails to load;
			// WhereNotNull then discards it. Example: legs 0 and 1 with only 0 in the map yields
			// the single line " 0 <- X".
			Func<int, string> routeAtLeg = leg =>
			                               {
			                               	if (!pathDictionary.ContainsKey(leg)) return null;

			                               	var sourceAtLeg = EnableDialog.LoadEditor(pathDictionary[leg]);

			                               	if (sourceAtLeg == null) return null;

			                               	return string.Format(" {0} <- {1}", leg, sourceAtLeg);
			                               };

			// One candidate string per leg object in the group, so repeated legs produce repeated
			// lines.
			var routes = (from destLeg in destGroup
			              select destLeg.DspObject.Leg
			              into leg
			              select routeAtLeg(leg)).WhereNotNull().ToArray();

			return routes;
		}


		IEnumerable<string> SourceRoutesAt(IGrouping<IDspSource, AspectList<IDspSource>> sourceGroup)
		{
			var pathDictionary = router.SaveView(sourceGroup.Key);
			if (pathDictionary == null) return Enumerable.Empty<string>();

			Func<int, string> routesAtLeg = leg =>
			                                {
			                                	if (!pathDictionary.ContainsKey(leg)) return null;

			                                	// Each leg maps to a collection of destinations.
			                                	// Those that LoadEditor turns into null are skipped,
			                                	// and an empty remainder drops the leg.
			                                	var destsAtLeg = (from dest in pathDictionary[leg]
			                                	                  select ViewAction.LoadEditor(dest)
			                                	                  into dest where dest != null select dest).ToArray();

			                                	if (destsAtLeg.Length == 0) return null;

			                                	var builder = new StringBuilder();

			                                	// Every formatted row becomes its own line prefixed
			                                	// by the leg and an arrow, so a leg with several
			                                	// destinations yields one multi-line string.
			                                	foreach (var line in RouteTable.FormatRows(destsAtLeg))
			                                	{
			                                		builder.AppendLine(string.Format(" {0} -> {1}", leg, line));
			                                	}

			                                	return builder.ToString();
			                                };

			var routes = (from sourceLeg in sourceGroup
			              select sourceLeg.DspObject.Leg
			              into leg
			              select routesAtLeg(leg)).WhereNotNull().ToArray();

			return routes;
		}


		TeltanexEventArgs<IDspSource, string[]> SummarizeSourceRoutes(IGrouping<IDspSource, AspectList<IDspSource>> sourceGroup)
		{
			return new TeltanexEventArgs<IDspSource, string[]>(sourceGroup.Key, SourceRoutesAt(sourceGroup).ToArray());
		}


		DirectoryType<IDspDest, string[]> SummarizeDestRoutes(IGrouping<IDspDest, AspectList<IDspDest>> destGroup)
		{
			return new DirectoryType<IDspDest, string[]>(destGroup.Key, DestRoutesAt(destGroup).ToArray());
		}
	}

	/// <summary>
	/// Generates tables from lists.
	/// </summary>
	class RouteTable
	{
		/// <summary>
		/// Width that FormatRow pads the domain name to before appending the object.
		/// </summary>
		public ushort Justification { get; set; }

		public string FormatRow<TDspObject>(AspectList<TDspObject> row)
			where TDspObject : class, IRoutable
		{
			var domainName = row.DomainName.ToString();
			// Example: Justification 10 and name "abc" give 7 spaces. A name at or over the width
			// gets no padding.
			var padRight = Justification - domainName.Length;
			var spaces = padRight > 0 ? new string(' ', padRight) : string.Empty;

			return string.Format("{0}{1} ({2})", domainName, spaces, row.DspObject);
		}

		public static IEnumerable<string> FormatRows<TDspObject>(IList<AspectList<TDspObject>> rows)
			where TDspObject : class, IRoutable
		{
			// Names are measured by their ToString text, and the resulting width is cast to ushort
			// for Justification.
			var longestName = (from row in rows
			                   select row.DomainName.ToString()).Longest();

			var table = new RouteTable {Justification = (ushort) longestName.Length};

			// The query is lazy, so rows are formatted only when the caller enumerates it.
			return from row in
			       	rows
			       	select table.FormatRow(row);
		}
	}
}
