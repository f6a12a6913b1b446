/*
 * Implements the ROUTables command. It resolves an I/O Net domain name to an address, then prints
 * the Dante sources and/or destinations found in the nested domains under it, each as a table.
 * Every listed component is paired with a registry lookup by address, and components with no Dante
 * entry are left out of the count and the table.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(ICommand))]
    internal sealed class ShowDanteRoutablesCommand : ICommand
    {
        [ImportingConstructor]
        private ShowDanteRoutablesCommand(DomainsManager solraLorManager, DanteIORegistry danteIORegistry)
        {
            _solraLorManager = solraLorManager;
            _danteIORegistry = danteIORegistry;
            _sourceListing = DanteSourceAssociation.CreateTabulator(solraLorManager);
            // The dest table comes from ActivatorResolver.LoadActivity, matching the
            // ActivatorResolver rows built by CreateDestAssociation.
            _destListing = ActivatorResolver.LoadActivity(solraLorManager);
        }

        public CmdBase Cmd
        {
            get
            {
                // A new Cmd is built on each get, and it calls back into
                // ShowDanteAssociationsForDomainName.
                return new Cmd("ROUTables", "Queries associations between Dante routables and I/O Net domains.",
                    ShowDanteAssociationsForDomainName,
                    new MandatoryArgument(DOMAIN_NAME, "I/O Net domain within which to display associated Dante routables."),
                    new SwitchArgument('s', SOURCES, "Show source(s)"),
                    new SwitchArgument('d', DESTINATIONS, "Show destination(s)"));
            }
        }

        private void ShowDanteAssociationsForDomainName(UserArgumentValues theArgs)
        {
            bool showListSources = theArgs.ArgumentIsPresent(SOURCES),
                 showListDests   = theArgs.ArgumentIsPresent(DESTINATIONS);

            string domainName;
            if (!theArgs.GetValueForArgument(DOMAIN_NAME, out domainName))
                return;

            var address = _solraLorManager.Resolve(domainName);
            // A fully masked address is how a failed resolve shows up here, so nothing is listed
            // for it.
            if (address.IsFullyMasked)
            {
                Console.WriteLine(@"Error: could not resolve domain name ""{0}""", domainName);
                return;
            }

            // The two switches only narrow the output. With neither switch, or with both, sources
            // and dests are both listed. With only -s, just sources are listed; with only -d, just
            // dests.
            if (showListSources || !showListDests)
                ListSourcesAtAddress(address);

            if (showListDests || !showListSources)
                ListDestsAtAddress(address);
        }

        private void ListSourcesAtAddress(Address address)
        {
            // Takes the input-style audio domains under the address, keeps components whose
            // address is a source, looks each one up in the Dante source registry, and drops those
            // with no match.
            var items = 
	            _solraLorManager.GetNestedDomains(
		            address, RoutingAssignerArgs.IoStyle.Input, Signals.Audio)
                    .OfType<Component>().Where(c => c.Address.IsSource)
                    .Select(CreateSourceAssociation).Where(dap => dap.Source != null).ToArray();

            // The message names the domain by its looked-up name, not its raw address.
            if (items.Length == 0)
                Console.WriteLine(@"No Dante sources found within {0}.", _solraLorManager.Lookup(address));
            else
            {
                Console.WriteLine(@"Found {0} sources:", items.Length);
                Console.WriteLine(_sourceListing.Tabulate(items, false));
            }
        }

        private void ListDestsAtAddress(Address address)
        {
            // An output-style query is used for dests; the split is made by
            // IsDestination, and rows whose lookup found no dest are dropped.
            var items =
	            _solraLorManager.GetNestedDomains(
		            address, RoutingAssignerArgs.IoStyle.Output, Signals.Audio)
                    .OfType<Component>().Where(c => c.Address.IsDestination)
                    .Select(CreateDestAssociation).Where(dap => dap.CloseStub != null).ToArray();

            if (items.Length == 0)
                Console.WriteLine(@"No Dante dests found within {0}.", _solraLorManager.Lookup(address));
            else
            {
                 Console.WriteLine(@"Found {0} dests:", items.Length);
                 Console.WriteLine(_destListing.Tabulate(items, false));
            }
        }

        private DanteSourceAssociation CreateSourceAssociation(Component component)
        {
            return new DanteSourceAssociation(component, _danteIORegistry.Sources.GetByAddress(component.Address));
        }

        private ActivatorResolver CreateDestAssociation(Component component)
        {
            return new ActivatorResolver(component, _danteIORegistry.Dests.GetByAddress(component.Address));
        }

        /// <summary>
        /// These names link the Cmd's argument definitions to the lookups in the callback, so both
        /// must use the same string.
        /// </summary>
        private const string DOMAIN_NAME = "domainName";
        private const string SOURCES = "sources";
        private const string DESTINATIONS = "dests";
        private readonly DomainsManager _solraLorManager;
        private readonly DanteIORegistry _danteIORegistry;
        private readonly Tabulator<DanteSourceAssociation> _sourceListing;
        private readonly Tabulator<ActivatorResolver> _destListing;
    }
}
