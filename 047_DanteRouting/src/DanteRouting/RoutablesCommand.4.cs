/*
 * Defines the ROUTables console command, which lists Dante sources and destinations nested inside
 * a named I/O Net domain. Execute resolves the domain name, decides from the two switches which
 * lists to print, and hands the domain address to ShowSources or ShowDests. Each of these walks
 * the nested domains, keeps components whose address is a source or a destination, and pairs each
 * one with the registry entry at the same address. Entries without a deploy command are dropped,
 * and the rest are counted and printed through a tabulator that the constructor builds from the
 * domains manager.
 */
namespace PRIRORA.DanteRouting
{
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

    [Export(typeof(ICommand))]
    internal sealed class RoutablesCommand : ICommand
    {
        private const string DomainNameArg = "domainName";
        private const string SourcesArg = "sources";
        private const string DestsArg = "dests";
        private readonly DomainsManager              domainsManager;
        private readonly Tabulator<PackageStream> sourceTabulator;
        private readonly Tabulator<FileTree>   destTabulator;
        private readonly DanteIoRegistry             ioRegistry  = DanteIoRegistry.Instance;

        private RoutablesCommand()
        {
            domainsManager  = CoreComponentsImporter.DomainsManager;
            sourceTabulator = PackageStream.DeleteStore(domainsManager);
            destTabulator   = FileTree.DeleteStore(domainsManager);
        }

        public CmdBase Cmd => new Cmd("ROUTables", "Queries associations between Dante routables and I/O Net domains.", Execute, new MandatoryArgument(DomainNameArg, "I/O Net domain within which to display associated Dante routables."), new SwitchArgument('s', SourcesArg, "Show source(s)"), new SwitchArgument('d', DestsArg, "Show destination(s)"));

        private void Execute(UserArgumentValues args)
        {
            var showSources    = args.ArgumentIsPresent(SourcesArg);
            var showDests     = args.ArgumentIsPresent(DestsArg);

            // If the mandatory domain name cannot be read, the command returns without printing
            // anything.
            if (!args.GetValueForArgument(DomainNameArg, out String domainName))
                return;

            var domainAddress = domainsManager.Resolve(domainName);

            // The code treats a fully masked address as an unresolved name, so nothing is listed
            // for it.
            if (domainAddress.IsFullyMasked)
            {
                Console.WriteLine("Error: could not resolve domain name \"{0}\"", domainName);
                return;
            }

            // The switches only narrow the output: with neither switch both lists print, with -s
            // alone only sources print, and with both switches both lists print.
            if (showSources || !showDests)
                ShowSources(domainAddress);

            if (showDests || !showSources)
                ShowDests(domainAddress);
        }

        private void ShowSources(Address domainAddress)
        {
            // The count and table reflect only entries whose DeployCommand is not null, so
            // components that pass the source test can still be left out.
            var sources = domainsManager.GetNestedDomains(domainAddress, IoStyle.DestinationOrSource).OfType<Component>().Where(component => component.Address.IsSource).Select<Component, PackageStream>(CreateSourceEntry).Where(entry => entry.DeployCommand != null).ToArray();

            if (sources.Length == 0)
                Console.WriteLine("No Dante sources found within {0}.", domainsManager.Lookup(domainAddress));
            else
            {
                Console.WriteLine("Found {0} sources:", sources.Length);
                // Passing false for keepEmptyCollections omits empty collections from the table.
                Console.WriteLine(sourceTabulator.Tabulate(sources, keepEmptyCollections: false));
            }
        }

        private void ShowDests(Address domainAddress)
        {
            // Same pipeline as ShowSources, with IsDestination as the address test and FileTree
            // entries built by CreateDestEntry.
            var dests = domainsManager.GetNestedDomains(domainAddress, IoStyle.DestinationOrSource).OfType<Component>().Where(component => component.Address.IsDestination).Select<Component, FileTree>(CreateDestEntry).Where(entry => entry.DeployCommand != null).ToArray();

            if (dests.Length == 0)
                Console.WriteLine("No Dante dests found within {0}.", domainsManager.Lookup(domainAddress));
            else
            {
                Console.WriteLine("Found {0} dests:", dests.Length);
                Console.WriteLine(destTabulator.Tabulate(dests, keepEmptyCollections: false));
            }
        }

        private PackageStream CreateSourceEntry(Component component) =>
            new PackageStream(component, ioRegistry.Sources.GetByAddress(component.Address));

        private FileTree CreateDestEntry(Component component) => new FileTree(component, ioRegistry.Dests.GetByAddress(component.Address));
    }
}
