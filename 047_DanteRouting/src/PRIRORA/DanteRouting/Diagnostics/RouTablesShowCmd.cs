/*
 * Implements the ROUTables console command. It resolves a domain name, gathers the component
 * domains nested beneath it, and lists those that have Dante sources, destinations or both. Each
 * nested component is paired with the registry entry at its address: RouTable rows for sources and
 * AssistantDictionary rows for destinations. Rows without a matching entry are dropped. Both
 * tabulators are built once in the constructor and reused on every run, and errors and results are
 * written straight to the console.
 */
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting.Diagnostics
{
    /// <summary>
    /// Command for displaying Routables.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class RouTablesShowCmd : ICommand
    {
        private readonly Tabulator<RouTable> tabulator;
        private readonly Tabulator<AssistantDictionary> destTabulator;
        private readonly DomainsManager domainsManager;
        private readonly DanteIORegistry registry;

        [ImportingConstructor]
        private RouTablesShowCmd(DomainsManager domainsManager, DanteIORegistry ioRegistry)
        {
            this.domainsManager = domainsManager;
            registry = ioRegistry;
            // The column layouts depend only on the domains manager, so they are built once here
            // rather than on each invocation.
            tabulator = RouTable.LoadEditor(domainsManager);
            destTabulator = AssistantDictionary.LoadEditor(domainsManager);
        }

        public CmdBase Cmd
        {
            get
            {
                // A new Cmd object is built on each access; the bootstrap component reads it once
                // when it registers commands.
                return new Cmd("ROUTables", "Queries associations between Dante routables and I/O Net domains.",
                               Callback, new MandatoryArgument("domainName", "I/O Net domain within which to " +
                                                                              "display associated Dante routables."),
							   new SwitchArgument('s', "sources", "Show source(s)"),
							   new SwitchArgument('d', "dests", "Show destination(s)"));
            }
        }

        private void Callback(UserArgumentValues arguments) {
            var DShow = arguments.ArgumentIsPresent("sources");
            var DShow2 = arguments.ArgumentIsPresent("dests");
            string domainName;
            // If no domain name value is obtained, the command ends without printing anything.
            if (!arguments.GetValueForArgument("domainName", out domainName))
                return;

            Address address = domainsManager.Resolve(domainName);
            // A fully masked address is treated as a failed resolution, and nothing else is
            // printed after the error.
            if (address.IsFullyMasked)
            {
                System.Console.WriteLine(@"Error: could not resolve domain name ""{0}""", domainName);
                return;
            }

            // Neither switch shows both lists. -s alone shows only sources, -d alone shows only
            // destinations, and both switches show both lists.
            if (DShow || !DShow2)
            {
                // Only components whose address is a source are kept, and CloneS pairs each one
                // with the registry source at that address. A null TxChannel means no Dante source
                // is registered there, so that row is dropped.
                var al = domainsManager.GetNestedDomains(address, default(IoStyle), 0)
                        .OfType<Component>()
                        .Where(component => component.Address.IsSource)
                        .Select(CloneS)
                        .Where(taggedId => taggedId.TxChannel != null).ToArray();
                if (al.Length == 0)
                    System.Console.WriteLine(@"No Dante sources found within {0}.", domainsManager.Lookup(address));
                else
                {
                    System.Console.WriteLine("Found {0} sources:", al.Length);
                    System.Console.WriteLine(tabulator.Tabulate(al, false));
                }
            }

            if (DShow2 || !DShow)
            {
                // Same pipeline for destinations, except that rows are dropped when CheckPath is
                // null rather than when the source is null.
                var al = domainsManager.GetNestedDomains(address, default(IoStyle), 0)
                        .OfType<Component>()
                        .Where(component => component.Address.IsDestination)
                        .Select(Clone)
                        .Where(taggedId => taggedId.CheckPath != null).ToArray();
                if (al.Length == 0)
                    System.Console.WriteLine(@"No Dante dests found within {0}.", domainsManager.Lookup(address));
                else
                {
                    System.Console.WriteLine("Found {0} dests:", al.Length);
                    System.Console.WriteLine(destTabulator.Tabulate(al, false));
                }
            }
        }

        private RouTable CloneS(Component component)
        {
            return new RouTable(component, registry.Sources.GetByAddress(component.Address));
        }

        private AssistantDictionary Clone(Component component)
        {
            var createNewCollection = new AssistantDictionary(component, registry.Dests.GetByAddress(component.Address));
            return createNewCollection;
        }
    }
}
