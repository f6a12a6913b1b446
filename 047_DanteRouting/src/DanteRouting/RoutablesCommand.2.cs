/*
 * Implements the ROUTables command. It resolves an I/O Net domain name to an address and walks the
 * domains nested under it. It keeps the source or destination components that have a Dante
 * counterpart in DanteIoRegistry, and prints them as tables. Both tabulators are built once in the
 * constructor from the shared DomainsManager.
 */
using System;
using System.Linq;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.DanteRouting;


namespace PRIRORA.DanteRouting
{
	[System.ComponentModel.Composition.Export(typeof(ICommand))]
	internal sealed class RoutablesCommand : ICommand
	{
		private RoutablesCommand()
		{
			domainsManager	 = CoreComponentsImporter.DomainsManager;
			sourcesTabulator	 = DanteSourceRow.CreateTabulator(domainsManager);
			destsTabulator	 = StubStreamDirectoryManager.ConnectToolbox(domainsManager);
		}
		
		
		
		public CmdBase Cmd
		{
			get
			{
				return new Cmd("ROUTables", "Queries associations between Dante routables and I/O Net domains.", OnRoutablesCmd,
					new MandatoryArgument(DomainNameArg, "I/O Net domain within which to display associated Dante routables."),
					new SwitchArgument('s', SourcesArg, "Show source(s)"),
					new SwitchArgument('d', DestsArg, "Show destination(s)"));
			}
		}
		
		
		
		private void OnRoutablesCmd(UserArgumentValues args)
		{
			bool showSources	 = args.ArgumentIsPresent(SourcesArg);
			bool showDests	 = args.ArgumentIsPresent(DestsArg);
			
			string domainName;
			// If no domain name value is obtained, the command returns without printing anything.
			if (!args.GetValueForArgument(DomainNameArg, out domainName))  return;
			
			Address address	 = domainsManager.Resolve(domainName);
			// A fully masked address is how a failed Resolve is detected here.
			if (address.IsFullyMasked)
			{
				Console.WriteLine("Error: could not resolve domain name \"{0}\"", domainName);
				return;
			}
			
			// With no switch or both switches given, both tables are shown. With only -s given,
			// only sources are shown, and with only -d only destinations.
			if (showSources || !showDests)  ShowSources(address);
			if (showDests || !showSources)  ShowDests(address);
		}



		private void ShowSources(Address domain)
		{
			// Only nested Components whose address is a source are kept. Each is paired with its
			// registry entry, and rows whose lookup found no Dante source are dropped.
			DanteSourceRow[] rows	 = domainsManager
				.GetNestedDomains(domain)
				.OfType<Component>()
				.Where(component => component.Address.IsSource)
				.Select(CreateSourceRow)
				.Where(row => row.Source != null)
				.ToArray();
			
			// An empty result is reported using the domain's looked-up name rather than the raw
			// address.
			if (rows.Length == 0)
			{
				Console.WriteLine("No Dante sources found within {0}.", domainsManager.Lookup(domain));
				return;
			}
			
			Console.WriteLine("Found {0} sources:", rows.Length);
			Console.WriteLine(sourcesTabulator.Tabulate(rows));
		}
		
		
		
		private void ShowDests(Address domain)
		{
			// This mirrors ShowSources for destination addresses. A row is kept only if its
			// DisconnectEditor is set.
			StubStreamDirectoryManager[] rows	 = domainsManager
				.GetNestedDomains(domain)
				.OfType<Component>()
				.Where(component => component.Address.IsDestination)
				.Select(CreateDestRow)
				.Where(row => row.DisconnectEditor != null)
				.ToArray();
			
			if (rows.Length == 0)
			{
				Console.WriteLine("No Dante dests found within {0}.", domainsManager.Lookup(domain));
				return;
			}
			
			Console.WriteLine("Found {0} dests:", rows.Length);
			Console.WriteLine(destsTabulator.Tabulate(rows));
		}



		private DanteSourceRow CreateSourceRow(Component component)
		{
			// GetByAddress may give a row a null Source, and ShowSources filters such rows out
			// afterwards.
			return new DanteSourceRow(component, registry.Sources.GetByAddress(component.Address));
		}
		


		private StubStreamDirectoryManager CreateDestRow(Component component)
		{
			return new StubStreamDirectoryManager(component, registry.Dests.GetByAddress(component.Address));
		}
		
		
		
		private const string									DomainNameArg	 = "domainName";
		private const string									SourcesArg	 = "sources";
		private const string									DestsArg	 = "dests";
		
		private readonly DanteIoRegistry						registry	 = DanteIoRegistry.Instance;
		private readonly DomainsManager							domainsManager;
		private readonly Tabulator<DanteSourceRow>				sourcesTabulator;
		private readonly Tabulator<StubStreamDirectoryManager>	destsTabulator;
	}
}
