/*
 * Defines the ROUTables console command, which lists the Dante routables inside one I/O Net
 * domain. The domain name is resolved to an address. The components nested under that address are
 * split into sources or destinations by their address flags. Each one is paired with its registry
 * entry as a row. Rows whose PublishGroup is null are discarded. The rest are printed as a table,
 * or a "none found" message is printed naming the domain.
 */
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteRouting;
using CONSOLE = System.Console;

namespace PRIRORA.DanteRouting
{
	[Export(typeof (ICommand))]
	internal sealed class RoutablesCommand : ICommand
	{
		/// <summary>
		/// Both row builders read sources and dests from this registry.
		/// </summary>
		private readonly DanteIoRegistry registry = DanteIoRegistry.Instance;
		private readonly DomainsManager domainsManager;
		private readonly Tabulator<ViewContext> sourceTabulator;
		private readonly Tabulator<StoreLoader> destTabulator;
		private const string DomainNameArg = "domainName";
		private const string SourcesArg = "sources";
		private const string DestsArg = "dests";

		private RoutablesCommand()
		{
			domainsManager = CoreComponentsImporter.DomainsManager;
			// The tabulators are built from the domains manager once, here, and reused on every
			// run of the command.
			sourceTabulator = ViewContext.AttachConnection(domainsManager);
			destTabulator = StoreLoader.AttachConnection(domainsManager);
		}

		public CmdBase Cmd
		{
			get
			{
				return new Cmd(
					"ROUTables",
					"Queries associations between Dante routables and I/O Net domains.",
					Execute,
					new MandatoryArgument(DomainNameArg, "I/O Net domain within which to display associated Dante routables."),
					new SwitchArgument('s', SourcesArg, "Show source(s)"),
					new SwitchArgument('d', DestsArg, "Show destination(s)")
				);
			}
		}

		private void Execute(UserArgumentValues args)
		{
			bool showSources = args.ArgumentIsPresent(SourcesArg);
			bool showDests = args.ArgumentIsPresent(DestsArg);
			string domainName;
			// If no domain name value is available, the command returns without printing anything.
			if (!args.GetValueForArgument(DomainNameArg, out domainName))
			{
				return;
			}
			Address address = domainsManager.Resolve(domainName);
			// A fully masked address is how a failed name resolution shows up, so nothing is
			// listed.
			if (address.IsFullyMasked)
			{
				CONSOLE.WriteLine("Error: could not resolve domain name \"{0}\"", domainName);
			}
			else
			{
				// If neither switch is given, both lists are shown. With only -s, the second test
				// is false and just sources print. With both switches, both lists print.
				if (showSources || !showDests)
				{
					ShowSources(address);
				}
				if (showDests || !showSources)
				{
					ShowDests(address);
				}
			}
		}

		private void ShowSources(Address address)
		{
			// The PublishGroup filter runs after the rows are built. Components that are filtered
			// out do not count toward "Found {0}", so the empty message can appear even when
			// source components exist.
			ViewContext[] rows = domainsManager.GetNestedDomains(address).OfType<Component>().Where(component => component.Address.IsSource).Select(CreateSourceRow).Where(row => row.PublishGroup != null).ToArray();
			if (rows.Length == 0)
			{
				CONSOLE.WriteLine("No Dante sources found within {0}.", domainsManager.Lookup(address));
			}
			else
			{
				CONSOLE.WriteLine("Found {0} sources:", rows.Length);
				CONSOLE.WriteLine(sourceTabulator.Tabulate(rows, false));
			}
		}

		private void ShowDests(Address address)
		{
			// This mirrors ShowSources but uses the IsDestination flag and the dests registry.
			StoreLoader[] rows = domainsManager.GetNestedDomains(address).OfType<Component>().Where(component => component.Address.IsDestination).Select(CreateDestRow).Where(row => row.PublishGroup != null).ToArray();
			if (rows.Length == 0)
			{
				CONSOLE.WriteLine("No Dante dests found within {0}.", domainsManager.Lookup(address));
			}
			else
			{
				CONSOLE.WriteLine("Found {0} dests:", rows.Length);
				CONSOLE.WriteLine(destTabulator.Tabulate(rows, false));
			}
		}

		private ViewContext CreateSourceRow(Component component)
		{
			return new ViewContext(component, registry.Sources.GetByAddress(component.Address));
		}

		private StoreLoader CreateDestRow(Component component)
		{
			return new StoreLoader(component, registry.Dests.GetByAddress(component.Address));
		}
	}
}
