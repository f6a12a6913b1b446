/*
 * RoutablesCommand supplies the ROUTables command, which takes a domain name and lists the Dante
 * routables found under that domain. Execute resolves the name through DomainsManager and stops
 * with an error message if nothing is resolved. It then calls ShowSources, ShowDests or both,
 * depending on the switches. Each of those walks the nested domain components and keeps those of
 * the right direction. It pairs each with the registry's entry for its address, drops components
 * that have no entry, and prints a count and a table. Both tabulators are built once in the
 * constructor and reused for every run.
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

namespace PRIRORA.DanteRouting
{
	using DanteRegistry = DanteIORegistry;

	[Export(typeof(ICommand))]
	sealed class RoutablesCommand : ICommand
	{
		private const string DomainNameArg = "domainName";
		private const string SourcesArg = "sources";
		private const string DestsArg = "dests";

		private readonly DomainsManager domainsManager;
		private readonly DanteIORegistry registry;
		private readonly Tabulator<DanteSourceInfo> sourcesTabulator;
		private readonly Tabulator<PathEventArgs> destsTabulator;

		[ImportingConstructor]
		private RoutablesCommand(
			DomainsManager domainsManager,
            DanteRegistry registry)
		{
			this.domainsManager = domainsManager;
			this.registry = registry;
			sourcesTabulator = DanteSourceInfo.CreateTabulator(domainsManager);
			destsTabulator = PathEventArgs.EnableAspect(domainsManager);
		}

		/// <summary>
		/// Each access builds a new Cmd object, with the domain name as a mandatory argument and -s
		/// and -d as switches.
		/// </summary>
		public CmdBase Cmd
		{
			get
			{
				return new Cmd(
					"ROUTables",
					"Queries associations between Dante routables and I/O Net domains.",
					Execute,
					new MandatoryArgument(
						DomainNameArg,
						"I/O Net domain within which to display associated Dante routables."),
					new SwitchArgument(
						's',
						SourcesArg,
						"Show source(s)"),
					new SwitchArgument(
						'd',
						DestsArg,
						"Show destination(s)"));
			}
		}

		private void Execute(UserArgumentValues arguments)
		{
			var showSources = arguments.ArgumentIsPresent(SourcesArg);
			var showDests = arguments.ArgumentIsPresent(DestsArg);
			string args;

			// If the interpreter gives no value for the mandatory argument, the command returns
			// without printing anything.
			if (!arguments.GetValueForArgument(DomainNameArg, out args))
				return;

			var domains = domainsManager.Resolve(args);

			// A fully masked result is treated as an unknown name.
			if (domains.IsFullyMasked)
			{
				Console.WriteLine("Error: could not resolve domain name \"{0}\"", args);
				return;
			}

			// With neither switch, both listings print. With -s only, just sources print, and with
			// -d only, just dests. With both switches, both listings print.
			if (showSources || !showDests)
				ShowSources(domains);

			if (showDests || !showSources)
				ShowDests(domains);
		}

		private void ShowSources(Address domain)
		{
			// Only components whose address is a source are kept, and a component is dropped when
			// the registry has no source for its address.
			var sources = domainsManager
				.GetNestedDomains(domain)
				.OfType<Component>()
				.Where(component => component.Address.IsSource)
				.Select(component => new DanteSourceInfo(
					component,
					registry.Sources.GetByAddress(component.Address)))
				.Where(info => info.Source != null)
				.ToArray();

			// An empty result prints a message naming the domain and no table.
			if (sources.Length == 0)
			{
                Console.WriteLine(
					"No Dante sources found within {0}.",
                    domainsManager.Lookup(domain));
				return;
			}

            Console.WriteLine("Found {0} sources:", sources.Length);
			Console.WriteLine(sourcesTabulator.Tabulate(sources, false));
		}

		private void ShowDests(Address domain)
		{
			// This mirrors ShowSources for destination addresses, but it wraps each pair in
			// PathEventArgs and keeps only entries whose DeleteFunction is non-null.
			var dests = domainsManager
				.GetNestedDomains(domain)
				.OfType<Component>()
				.Where(component => component.Address.IsDestination)
				.Select(component => new PathEventArgs(
					component,
					registry.Dests.GetByAddress(component.Address)))
				.Where(info => info.DeleteFunction != null)
				.ToArray();

			if (dests.Length == 0)
			{
                Console.WriteLine(
					"No Dante dests found within {0}.",
                    domainsManager.Lookup(domain));
				return;
			}

			Console.WriteLine("Found {0} dests:", dests.Length);
            Console.WriteLine(destsTabulator.Tabulate(dests, false));
		}
	}
}
