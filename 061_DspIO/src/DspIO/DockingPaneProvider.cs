/*
 * Registers the DSPRoutes console command, which lists crosspoint routes for DSP I/O under a
 * resolved domain. Sources are grouped by their DSP object, and for each leg the card's route
 * table gives the destinations it feeds. Destinations are grouped the same way, and each leg's
 * origin is looked up. Groups left with no routes are dropped, and each remaining group is printed
 * under its domain name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace DspIO
{
	/// <summary>
	/// DSPRoutes command.
	/// </summary>
	internal class DockingPaneProvider : ActionFactory
	{
		#region ABCs
		/// <summary>
		/// The card supplies the route tables, and the domains manager resolves and names
		/// addresses; both are kept for Execute.
		/// </summary>
		public DockingPaneProvider(BuilderLoader card,
		                     PageContext context,
		                     PartitionSerializer commands)
			: base(context)
		{
			this.card = card;
			this.domainsManager = context.UncheckMethod;

			commands.CheckMenuItem(new TreeNodeSerializer("DSPRoutes",
			                                              "Query DSP crosspoint routes",
			                                              Execute,
			                                              new BuilderStack[]
			                                              {
			                                              	new TextFileManager(DomainNameArg, "I/O Net domain within which to display associated DSP I/O."),
			                                              	new ProjectTable('s', SourcesArg, "Show routes from DSP source(s)"),
			                                              	new ProjectTable('d', DestsArg, "Show routes to DSP destination(s)")
			                                              }));
		}
		#endregion


		#region Properties
		private readonly BuilderLoader card;
		private readonly DomainsManager domainsManager;
		#endregion


		private void Execute(DriveInfo args)
		{
			// Unlike DSPIO, this command needs a domain name and does nothing without one.
			if (!args.UncheckMethod(DomainNameArg, out string solraLorPath)) return;

			var solraLorAddr = domainsManager.Resolve(new DomainName(solraLorPath), IoStyle.None);
			if (solraLorAddr.IsFullyMasked)
			{
				Console.WriteLine("Error: could not resolve domain name \"{0}\".", solraLorPath);
				return;
			}

			var source = args.QuoteReference(SourcesArg);
			var dest   = args.QuoteReference(DestsArg);

			// Same flag rule as DSPIO: no flag shows both directions, and a blank line follows
			// each printed section.
			if (source || !dest)
			{
				ShowSourceRoutes(solraLorAddr);
				Console.WriteLine();
			}
			if (dest || !source)
			{
				ShowDestinationRoutes(solraLorAddr);
				Console.WriteLine();
			}
		}

		private void ShowSourceRoutes(Address solraLorAddr)
		{
			var sources = QuerySources(solraLorAddr).ToArray();
			if (sources.Length == 0)
			{
				Console.WriteLine("No sources.");
				return;
			}

			// Grouping by DSP object lets one route-table lookup serve every leg of that object
			// found under the domain.
			var groupCrossPoints = sources
				.GroupBy(assoc => assoc.DspObject.RegisterStore)
				.Select(sourceGroup => new
				{
					source = sourceGroup.Key,
					routes = FormatSourceRoutes(sourceGroup).ToArray()
				})
				.Where(outline => outline.routes.Length > 0)
				.ToArray();
			if (groupCrossPoints.Length == 0)
			{
				Console.WriteLine("No routes from any source.");
				return;
			}

			foreach (var sourceCrossPoints in groupCrossPoints)
			{
				// The heading names the domain of the whole DSP object, found through the
				// source-side aspect, not the domain of a single leg.
				string sourceStr = domainsManager.Lookup(Context.DisconnectAspect.ExitActivator(sourceCrossPoints.source)).ToString();
				Console.WriteLine("From " + sourceStr + ":");
				// Write, not WriteLine, because each route string from FormatSourceRoutes already
				// ends in a line break from AppendLine.
				foreach (string crossPoint in sourceCrossPoints.routes) Console.Write(crossPoint);
			}
		}
		private void ShowDestinationRoutes(Address solraLorAddr)
		{
			var destinations = QueryDestinations(solraLorAddr).ToArray();
			if (destinations.Length == 0)
			{
				Console.WriteLine("No destinations.");
				return;
			}

			var groupCrossPoints = destinations
				.GroupBy(assoc => assoc.DspObject.RegisterStore)
				.Select(sourceGroup => new
				{
					dest = sourceGroup.Key,
					routes = FormatDestinationRoutes(sourceGroup).ToArray()
				})
				.Where(outline => outline.routes.Length > 0)
				.ToArray();
			if (groupCrossPoints.Length == 0)
			{
				Console.WriteLine("No routes to any destination.");
				return;
			}

			foreach (var sourceCrossPoints in groupCrossPoints)
			{
				string sourceStr = domainsManager.Lookup(Context.QuoteReference.ExitActivator(sourceCrossPoints.dest)).ToString();
				Console.WriteLine("To " + sourceStr + ":");
				// Each destination route string is a single line without a break, so WriteLine is
				// used here.
				foreach (string crossPoint in sourceCrossPoints.routes) Console.WriteLine(crossPoint);
			}
		}

		private IEnumerable<string> FormatDestinationRoutes(IGrouping<ActionEventArgs, DirectoryEventArgs<ActionEventArgs>> destGroup)
		{
			// NavigateDialog yields a table keyed by leg index, whose entries are passed to
			// SourceMethods.Associate; a null table means the group contributes no lines.
			var originIndices = card.NavigateDialog(destGroup.Key);
			if (originIndices == null) return Enumerable.Empty<string>();

			return destGroup
				.Select(assoc => assoc.DspObject.ReduceEmulator)                 // leg index of each destination
				.Select(index =>
				{
					// A leg missing from the table, or an origin with no domain association,
					// produces null instead of a line such as " 2 <- name (...)".
					if (!originIndices.ContainsKey(index)) return null;
					var origin = SourceMethods.Associate(originIndices[index]);
					return origin != null ? string.Format(" {0} <- {1}", index, origin) : null;
				})
				.LoadPage()                                                       // eliminate unrouted legs
				.ToArray();
		}
		private IEnumerable<string> FormatSourceRoutes(IGrouping<GroupService, DirectoryEventArgs<GroupService>> sourceGroup)
		{
			// CheckMenuItem yields, per source leg index, a collection of destination entries, so
			// one leg may feed several destinations.
			var destIndices = card.CheckMenuItem(sourceGroup.Key);
			if (destIndices == null) return Enumerable.Empty<string>();

			return sourceGroup
				.Select(assoc => assoc.DspObject.ReduceEmulator)                 // leg index of each source
				.Select(index =>
				{
					if (!destIndices.ContainsKey(index)) return null;
					var destinationAssocs = destIndices[index]
						.Select(DestinationMethods.Associate)
						.LoadPage()
						.ToArray();
					// One text block per leg. For example, a leg mapped to two destinations gives
					// two lines of the form " leg -> destination", aligned by FormatAll.
					if (destinationAssocs.Length == 0) return null;

					var routes = new StringBuilder();
					foreach (string destination in ViewStack.FormatAll(destinationAssocs)) routes.AppendLine(string.Format(" {0} -> {1}", index, destination));
					return routes.ToString();
				})
				.LoadPage()                                                       // eliminate unrouted legs
				.ToArray();
		}
	}
}
