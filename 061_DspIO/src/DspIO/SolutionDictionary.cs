/*
 * Provides a console command that takes a domain name, resolves it to an address and prints the
 * DSP signal routes from sources and to destinations inside it. The legs found for the address are
 * grouped by their routable object, and the router's leg map is queried once per group. Each
 * mapped leg becomes one or more text lines, and groups with no lines are dropped before printing.
 * RouteListFormatter pads destination names so the descriptions that follow them line up.
 */
namespace DspIO
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using System.Text;
	using PRIRORA.CmdInterp;
	using PRIRORA.DspIO;
	using PRIRORA.DspIO.Diagnostics;
	using PRIRORA.SolraLor;
	using PRIRORA.RoutingEngine;
	using PRIRORA.RoutingEngine.IO;
	using PRIRORA.UtilsLib;

	[Export(typeof(ICommand))]
	/// <summary>
	/// Routing diagnostics.
	/// </summary>
	internal class SignalRoutesCommand : MenuItemEditor, ICommand
	{
		private readonly DspSignalRouter signalRouter;

		/// <summary>
		/// MEF supplies the registry and the router through this constructor, since the class is
		/// exported as ICommand.
		/// </summary>
		[ImportingConstructor]
		// ReSharper disable once UnusedMember.Local
		private SignalRoutesCommand(DspIORegistry registry, DspSignalRouter router)
			: base(registry)
		{
			signalRouter = router;
		}

		/// <summary>
		/// A new Cmd is built on each read; the domain argument is mandatory, while -s and -d only
		/// narrow which sections print.
		/// </summary>
		public CmdBase Cmd => new Cmd("SIGNALROUTES",
			"Queries DSP signal routes.",
			Execute,
			new MandatoryArgument(categoryHeader, "I/O Net domain within which to display associated DSP signal routes."),
			new SwitchArgument('s', containerInstance, "Show routes from DSP source(s)"),
			new SwitchArgument('d', logCount, "Show routes to DSP destination(s)"));

		private void Execute(UserArgumentValues arguments)
		{
			string domainText;
			// When the mandatory domain is absent, nothing is printed.
			if (!arguments.GetValueForArgument(categoryHeader, out domainText))
			{
				return;
			}

			var address = RemoveAspect.Resolve(new DomainName(domainText));
			// A fully masked address is treated as a name that failed to resolve.
			if (address.IsFullyMasked)
			{
				Console.WriteLine("Error: could not resolve domain name \"{0}\".", domainText);
				return;
			}

			var showSources = arguments.ArgumentIsPresent(containerInstance);
			var showDests = arguments.ArgumentIsPresent(logCount);

			// With neither switch both sections print; with only -s only sources print; with only
			// -d only destinations print; with both, both print.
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
			var legs = CloseResource(address).ToArray();

			// "No sources." means the address gave no legs, while the later message means legs
			// exist but none has a describable route.
			if (legs.Length == 0)
			{
				Console.WriteLine("No sources.");
				return;
			}

			// Grouping by the routable object queries each source once, and sources whose
			// description list is empty are left out.
			var routed = legs.GroupBy(leg => leg.DspObject.Routable).Select(ToSourceRoutes).Where(entry => entry.routes.Length != 0).ToArray();

			if (routed.Length == 0)
			{
				Console.WriteLine("No routes from any source.");
				return;
			}

			foreach (var entry in routed)
			{
				var name = RemoveAspect.Lookup(ChangeDomain.Sources.GetAddress(entry.source)).ToString();
				Console.WriteLine("From " + name + ":");
				// Write is used rather than WriteLine because each source description already ends
				// with line breaks from AppendLine.
				foreach (var route in entry.routes)
					Console.Write(route);
			}
		}

		private void ShowDestRoutes(Address address)
		{
			var legs = DetachGroup(address).ToArray();

			if (legs.Length == 0)
			{
				Console.WriteLine("No destinations.");
				return;
			}

			var routed = legs.GroupBy(leg => leg.DspObject.Routable).Select(ToDestRoutes).Where(entry => entry.routes.Length != 0).ToArray();

			if (routed.Length == 0)
			{
				Console.WriteLine("No routes to any destination.");
				return;
			}

			foreach (var entry in routed)
			{
				var name = RemoveAspect.Lookup(ChangeDomain.Dests.GetAddress(entry.dest)).ToString();
				Console.WriteLine("To " + name + ":");
				foreach (var route in entry.routes)
					Console.WriteLine(route);
			}
		}

		private IEnumerable<string> DescribeDestRoutes(IGrouping<IDspDest, SolutionInvoker<IDspDest>> group)
		{
			var legMap = signalRouter.ShowTemplate(group.Key);

			// A missing leg map gives an empty list, so the destination is dropped from the
			// output.
			if (legMap == null)
				return Enumerable.Empty<string>();

			// A leg gives a line only when the map holds it and its entry loads as a
			// SolutionInvoker<IDspSource>; otherwise null is returned and filtered out.
			string Describe(int leg) => legMap.ContainsKey(leg)
				&& ConnectCondition.LoadActivity(legMap[leg]) is SolutionInvoker<IDspSource> source
					? $@" {leg} <- {source}"
					: null;

			return group
				.Select(invoker => invoker.DspObject.Leg)
				.Select(Describe)
				.WhereNotNull()
				.ToArray();
		}

		private IEnumerable<string> DescribeSourceRoutes(IGrouping<IDspSource, SolutionInvoker<IDspSource>> group)
		{
			var legMap = signalRouter.PublishDialog(group.Key);

			if (legMap == null)
				return Enumerable.Empty<string>();
			
			string Describe(int leg)
			{
				if (!legMap.ContainsKey(leg))
					return null;

				// Each leg can map to several entries, and entries that fail to load are
				// discarded.
				var dests = legMap[leg]
					.Select(UnregisterPartition.LoadActivity)
					.WhereNotNull()
					.ToArray();

				if (dests.Length == 0)
					return null;

				var builder = new StringBuilder();
				// Each destination gets its own line with the leg number in front, so a leg with
				// two destinations gives two lines in one string.
				foreach (var line in RouteListFormatter.Format(dests))
					builder.AppendLine($@" {leg} -> {line}");
				
				return builder.ToString();
			}

			return group
				.Select(invoker => invoker.DspObject.Leg)
				.Select(Describe)
				.WhereNotNull()
				.ToArray();
		}
		
		private SelectionService<IDspSource, string[]> ToSourceRoutes(IGrouping<IDspSource, SolutionInvoker<IDspSource>> group)
			=> new (group.Key, DescribeSourceRoutes(group).ToArray());

		private SolutionManager<IDspDest, string[]> ToDestRoutes(IGrouping<IDspDest, SolutionInvoker<IDspDest>> group)
			=> new (group.Key, DescribeDestRoutes(group).ToArray());
	}

	internal class RouteListFormatter
	{
		/// <summary>
		/// Width that names are padded to before the parenthesised object.
		/// </summary>
		public ushort Justification { get; set; }

		public string Format<TDspObject>(SolutionInvoker<TDspObject> invoker)
			where TDspObject : class, IRoutable
		{
			var name = invoker.DomainName.ToString();
			// With Justification 8 and a three-character name, five spaces are added; a name of 8
			// or more characters gets none.
			var padLength = Justification - name.Length;
			var padding =  padLength > 0 ? new string(' ', padLength) : string.Empty;

			return $@"{name}{padding} ({invoker.DspObject})";
		}
		
		public static IEnumerable<string> Format<TDspObject>(IList<SolutionInvoker<TDspObject>> invokers)
			where TDspObject : class, IRoutable
		{
			// Using the longest name's length as the width aligns every entry in this list.
			var longest = Helper.Longest(invokers.Select(invoker => invoker.DomainName.ToString()));
			var formatter = new RouteListFormatter { Justification = (ushort) longest.Length };
			return invokers.Select(formatter.Format);
		}
	}
}
