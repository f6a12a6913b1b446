/*
 * Provides the ROUTables console command. It resolves an I/O Net domain name to an address and
 * walks that domain's nested components. It pairs each source or destination component with the
 * Dante registry entry at the same address, keeps only matched pairs, and prints them as tables.
 * The two switches select which lists appear; giving neither shows both.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.DanteRouting
{
	[Export(typeof(ICommand))]
	internal sealed class RoutablesCommand : ICommand
	{
		/// <summary>
		/// These argument names both declare the command's arguments and read their values back in
		/// Execute, so each pair must stay identical.
		/// </summary>
		private const string DomainNameArgument = "domainName";
		private const string SourcesArgument = "sources";
		private const string DestsArgument = "dests";

		private readonly DomainsManager domainsManager;
		private readonly Tabulator<SourceTableRow> sourceTabulator;
		private readonly Tabulator<DestTableRow> destTabulator;
		private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;

		private RoutablesCommand()
		{
			domainsManager = CoreComponentsImporter.DomainsManager;
			// Both tabulators receive the domains manager, presumably so table rows can render
			// domain-related columns.
			sourceTabulator = SourceTableRow.CreateTabulator(domainsManager);
			destTabulator = DestTableRow.CreateTabulator(domainsManager);
		}

		public CmdBase Cmd
		{
			get
			{
				return new Cmd("ROUTables",
				               "Queries associations between Dante routables and I/O Net domains.",
				               Execute,
				               new MandatoryArgument(DomainNameArgument,
				                                     "I/O Net domain within which to display associated Dante routables."),
				               new SwitchArgument('s', SourcesArgument, "Show source(s)"),
				               new SwitchArgument('d', DestsArgument, "Show destination(s)"));
			}
		}

		private void Execute(UserArgumentValues arguments)
		{
			bool showSources = arguments.ArgumentIsPresent(SourcesArgument);
			bool showDests = arguments.ArgumentIsPresent(DestsArgument);

			string domainName;

			// When no domain name value is obtained, the command ends without printing anything.
			if (!arguments.GetValueForArgument(DomainNameArgument, out domainName))
			{
				return;
			}

			Address domainAddress = domainsManager.Resolve(domainName);

			// A fully masked address is treated as failure to resolve the name, so nothing is
			// listed.
			if (domainAddress.IsFullyMasked)
			{
				Console.WriteLine("Error: could not resolve domain name \"{0}\"", domainName);
				return;
			}

			// Each list is shown if its own switch is set or the other one is absent. With -s
			// only, sources are listed; with -d only, dests; with neither or both, both lists.
			if (showSources ||
			    !showDests)
			{
				ListSources(domainAddress);
			}

			if (showDests ||
			    !showSources)
			{
				ListDests(domainAddress);
			}
		}

		private void ListSources(Address domainAddress)
		{
			// Only source components within the domain are kept. Entries with no registry match
			// (null AudioSource) are dropped, so the count printed is of matched sources
			// only.
			SourceTableRow[] entries =
				(from domain in domainsManager.GetNestedDomains(domainAddress)
				                              .OfType<Component>()
				                              .Where(domain => domain.Address.IsSource)
				 select CreateSourceEntry(domain))
				.Where(entry => entry.AudioSource != null)
				.ToArray();

			// The empty message names the domain by looking up its address rather than echoing the
			// typed name.
			if (entries.Length == 0)
			{
				Console.WriteLine("No Dante sources found within {0}.", domainsManager.Lookup(domainAddress));
				return;
			}

			Console.WriteLine("Found {0} sources:", entries.Length);
			Console.WriteLine(sourceTabulator.Tabulate(entries));
		}

		private void ListDests(Address domainAddress)
		{
			// Mirrors ListSources for destination components, dropping those whose registry lookup
			// gave a null AudioDest.
			DestTableRow[] entries =
				(from domain in domainsManager.GetNestedDomains(domainAddress)
				                              .OfType<Component>()
				                              .Where(component => component.Address.IsDestination)
				 select CreateDestEntry(domain))
				.Where(entry => entry.AudioDest != null)
				.ToArray();

			if (entries.Length == 0)
			{
				Console.WriteLine("No Dante dests found within {0}.", domainsManager.Lookup(domainAddress));
				return;
			}

			Console.WriteLine("Found {0} dests:", entries.Length);
			Console.WriteLine(destTabulator.Tabulate(entries));
		}

		/// <summary>
		/// The registry lookup may yield null. Such rows are still built here and filtered out by
		/// the caller afterwards.
		/// </summary>
		private SourceTableRow CreateSourceEntry(Component component) =>
			new SourceTableRow(component, danteIoRegistry.Sources.GetByAddress(component.Address));

		private DestTableRow CreateDestEntry(Component component) =>
			new DestTableRow(component, danteIoRegistry.Dests.GetByAddress(component.Address));
	}
}
