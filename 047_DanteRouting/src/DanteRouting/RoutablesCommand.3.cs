/*
 * Provides a diagnostic command that lists the Dante sources, destinations or both that are nested
 * inside a named I/O Net domain. The Cmd property declares the command with a mandatory domain
 * name and two switches and binds it to Execute. Execute resolves the name, chooses which lists to
 * print and calls ListSources and ListDests. Each list takes the domain's nested components, keeps
 * those whose address has the right direction and pairs each with its Dante I/O registry entry. It
 * prints the remaining blocks through a tabulator built once in the constructor.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using SolraLor = PRIRORA.SolraLor;
using CmdInterp = PRIRORA.CmdInterp;
using OF = PRIRORA.CmdInterp.OutputFormatting;
using NetDom = PRIRORA.SolraLor.Domains;
using PRIRORA.DanteRouting;
using static PRIRORA.DanteRouting.DanteIoRegistry;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(PRIRORA.DanteRouting.Diagnostics.ICommand))]
    sealed class RoutablesCommand : PRIRORA.DanteRouting.Diagnostics.ICommand
    {
        /// <summary>
        /// A new command object is built each time this property is read.
        /// </summary>
        public CmdInterp.CmdBase Cmd => new CmdInterp.Cmd(
            "ROUTables",
            "Queries associations between Dante routables and I/O Net domains.",
            Execute,
            new CmdInterp.MandatoryArgument(DomainNameArg, "I/O Net domain within which to display associated Dante routables."),
            new CmdInterp.SwitchArgument('s', SourcesArg, "Show source(s)"),
            new CmdInterp.SwitchArgument('d', DestsArg, "Show destination(s)")
        );

        RoutablesCommand()
        {
            // Both tabulators are built from the domains manager, so it has to be fetched first.
            domainsManager = SolraLor.CoreComponentsImporter.DomainsManager;
            sourceTabulator = SolutionInfoMethodTree.RebuildServer(domainsManager);
            destTabulator = EditorMethodTree.RebuildServer(domainsManager);
        }

        private void Execute(CmdInterp.UserArgumentValues args)
        {
            bool showSources = args.ArgumentIsPresent(SourcesArg);
            bool showDests = args.ArgumentIsPresent(DestsArg);
            // If the mandatory domain name has no value, the command prints nothing and returns.
            if (!args.GetValueForArgument(DomainNameArg, out string domainName))
                return;
            SolraLor.Address address = domainsManager.Resolve(domainName);
            // A fully masked address is treated as a name that could not be resolved.
            if (address.IsFullyMasked)
            {
                Console.WriteLine(@"Error: could not resolve domain name ""{0}""", domainName);
                return;
            }
            // With neither switch given, both lists print. With only -s, this test is true and the
            // next is false or false, so only sources print. With both switches, both lists print.
            if (showSources || !showDests)
                ListSources(address);
            if (showDests || !showSources)
                ListDests(address);
        }

        private void ListSources(SolraLor.Address domainAddress)
        {
            // Blocks whose SelectDockingPane is null are dropped after they are built, so the
            // count and the empty message cover only the remaining blocks.
            SolutionInfoMethodTree[] blocks = domainsManager.GetNestedDomains(domainAddress)
                .OfType<NetDom.Component>()
                .Where((NetDom.Component cmp) => cmp.Address.IsSource)
                .Select(MakeSourceBlock)
                .Where((SolutionInfoMethodTree block) => block.SelectDockingPane != null)
                .ToArray();
            // The empty message names the domain by looking up its address rather than repeating
            // the user's input.
            if (blocks.Length == 0)
                Console.WriteLine(@"No Dante sources found within {0}.", domainsManager.Lookup(domainAddress));
            else
            {
                Console.WriteLine(@"Found {0} sources:", blocks.Length);
                Console.WriteLine(sourceTabulator.Tabulate(blocks));
            }
        }
        private void ListDests(SolraLor.Address domainAddress)
        {
            // Works like ListSources, but keeps destination addresses and uses the registry's
            // Dests.
            EditorMethodTree[] blocks = domainsManager.GetNestedDomains(domainAddress)
                .OfType<NetDom.Component>()
                .Where((NetDom.Component cmp) => cmp.Address.IsDestination)
                .Select(MakeDestBlock)
                .Where((EditorMethodTree block) => block.SelectDockingPane != null)
                .ToArray();
            if (blocks.Length == 0)
                Console.WriteLine(@"No Dante dests found within {0}.", domainsManager.Lookup(domainAddress));
            else
            {
                Console.WriteLine(@"Found {0} dests:", blocks.Length);
                Console.WriteLine(destTabulator.Tabulate(blocks));
            }
        }
        /// <summary>
        /// The registry entry is found by the component's address, and whatever comes back goes
        /// straight into the block.
        /// </summary>
        private SolutionInfoMethodTree MakeSourceBlock(NetDom.Component component) =>
            new SolutionInfoMethodTree(component, ioRegistry.Sources.GetByAddress(component.Address));
        private EditorMethodTree MakeDestBlock(NetDom.Component component) =>
            new EditorMethodTree(component, ioRegistry.Dests.GetByAddress(component.Address));

        private readonly NetDom.DomainsManager domainsManager;
        /// <summary>
        /// The field initializer reads the registry's static Instance before the constructor body
        /// runs.
        /// </summary>
        private readonly DanteIoRegistry ioRegistry = Instance;
        private readonly OF.Tabulator<SolutionInfoMethodTree> sourceTabulator;
        private readonly OF.Tabulator<EditorMethodTree> destTabulator;

        /// <summary>
        /// These names key both the argument definitions in Cmd and the lookups in Execute, so the
        /// two must stay in step.
        /// </summary>
        private const string DomainNameArg = "domainName";
        private const string SourcesArg = "sources";
        private const string DestsArg = "dests";
    }
}
