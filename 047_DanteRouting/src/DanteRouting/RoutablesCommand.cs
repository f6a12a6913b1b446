using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(ICommand))]
    internal sealed class RoutablesCommand : ICommand
    {
        public CmdBase Cmd
        {
            get
            {
                return  new Cmd("ROUTables",
                                "Queries associations between Dante routables and I/O Net domains.",
                                OnCommand,
                                new MandatoryArgument(DomainNameArg, "I/O Net domain within which to display associated Dante routables."),
                                new SwitchArgument('s', SourcesArg, "Show source(s)"),
                                new SwitchArgument('d', DestsArg, "Show destination(s)"));
            }
        }

        /// <summary>
        ///     Callback for Dante routable querying command
        /// </summary>
        /// <param name="userArgs">parsed command arg values</param>
        private void OnCommand(UserArgumentValues userArgs)
        {
            bool showSources = userArgs.ArgumentIsPresent(SourcesArg);
            bool showDests = userArgs.ArgumentIsPresent(DestsArg);
            string domainName;
            // Without a domain name nothing is printed; the argument is mandatory, so the parser
            // is expected to have reported it.
            if (!userArgs.GetValueForArgument(DomainNameArg, out domainName))
            {
                return;
            }

            Address domainAddress = domainsManager.Resolve(domainName);
            // A fully masked address is what an unresolvable name yields, so nothing is listed for
            // it.
            if(domainAddress.IsFullyMasked)
            {
            	System.Console.WriteLine("Error: could not resolve domain name \"{0}\"", domainName);
            	return;
            }
            
            // With neither switch, or both, both lists are shown; a single switch shows only that
            // side.
            if (showSources || !showDests)
            {
                ShowSources(domainAddress);
            }

            if (showDests || !showSources)
            {
                ShowDests(domainAddress);
            }
        }

		/// <summary>
		///     List Dante source routables at the given address.
		/// </summary>
		/// <param name="address">Address to search for Dante sources</param>
		private void ShowSources(Address address)
        {
        	AssistantConverterDriveConverter[] sources = 
        		domainsManager
        		.GetNestedDomains(address)
				.OfType<Component>()
        		.Where(component => component.Address.IsSource)
				.Select(GetSourceRoutable)
				.Where(entry => entry.SortVector != null)
				.ToArray();
            
            // An empty result prints a message instead of an empty table.
            if(sources.Length == 0)
            {
            	System.Console.WriteLine("No Dante sources found within {0}.", domainsManager.Lookup(address));
            	return;
            }
            
            System.Console.WriteLine("Found {0} sources:", sources.Length);
            System.Console.WriteLine(sourcesTabulator.Tabulate(sources));
        }

        private void ShowDests(Address address)
        {
        	ViewServiceDriveConverter[] dests = 
        		domainsManager
        		.GetNestedDomains(address)
				.OfType<Component>()
        		.Where(component => component.Address.IsDestination)
				.Select(GetDestRoutable)
				.Where(entry => entry.SortVector != null)
				.ToArray();
            
            if(dests.Length == 0)
            {
            	System.Console.WriteLine("No Dante dests found within {0}.", domainsManager.Lookup(address));
            	return;
            }
            
            System.Console.WriteLine("Found {0} dests:", dests.Length);
            System.Console.WriteLine(destsTabulator.Tabulate(dests));
        }

		/// <summary>
		///     Retrieves the Dante source routable associated with the given I/O Net address.
		/// </summary>
		/// <param name="component">I/O Net address from which to obtain parallel Dante routable.</param>
		/// <returns>Dante source routable, or null if no source routable matching the key exists.</returns>
		private AssistantConverterDriveConverter GetSourceRoutable(Component component)
		{
			// Always returns a wrapper; when the registry has no source at the address, the null
			// from the lookup shows up as a null SortVector and is filtered out later.
			return 
				new AssistantConverterDriveConverter(
					component,
					danteIoRegistry.Sources.GetByAddress(component.Address));
		}

		/// <summary>
		///     Retrieves the Dante dest routable associated with the given I/O Net address.
		/// </summary>
		/// <param name="component">I/O Net address from which to obtain parallel Dante routable.</param>
		/// <returns>Dante dest routable, or null if no dest routable matching the key exists.</returns>
		private ViewServiceDriveConverter GetDestRoutable(Component component)
		{
			return 
				new ViewServiceDriveConverter(
					component,
					danteIoRegistry.Dests.GetByAddress(component.Address));
		}
		
        private readonly DomainsManager domainsManager;
        
        private readonly DanteIoRegistry danteIoRegistry = DanteIoRegistry.Instance;

		private readonly Tabulator<AssistantConverterDriveConverter> sourcesTabulator;
		private readonly Tabulator<ViewServiceDriveConverter> destsTabulator;

		private const string DomainNameArg = "domainName";
		private const string SourcesArg = "sources";
		private const string DestsArg = "dests";

        /// <summary>
        /// The tabulators are built from the domains manager, so it is taken from the core importer
        /// first.
        /// </summary>
        private RoutablesCommand()
        {
        	domainsManager = CoreComponentsImporter.DomainsManager;
			sourcesTabulator = AssistantConverterDriveConverter.CheckComponent(domainsManager);
			destsTabulator = ViewServiceDriveConverter.CheckComponent(domainsManager);
		}
    }
}
