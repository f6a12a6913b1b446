/*
 * Provides console diagnostics that list Dante sources and destinations and their terminal slot
 * assignments. ShowRoutablesCommand resolves a domain name to an address and walks the nested
 * Component domains under it. It pairs each source or destination component with the Dante entry
 * found for its address in DanteIoRegistry, drops components without a match, and prints the rest
 * as tables. SourceRoutableInfo is the row type for the source table and defines its columns.
 * ShowTerminalSlotsCommand hands the slot assignment registries to its base class and declares the
 * TERMSLOT command. Both command classes are exported as the DanteRouting diagnostics ICommand.
 */
namespace PRIRORA.DanteRouting
{
    using System;
    using System.Linq;

    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.DanteDotNet.Routing;
    using PRIRORA.DanteRouting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine.Diagnostics;

    /// <summary>
    /// Assists in composition of output for display in the <see cref="ShowRoutablesCommand"/> command.
    /// </summary>
    /// <seealso cref="ShowRoutablesCommand"/>
    internal class SourceRoutableInfo
    {
        /// <summary>
        /// The I/O Net component whose address identifies the row and feeds the "domain name" and
        /// "address" columns.
        /// </summary>
        private readonly Component domain;

        /// <summary>
        /// The Dante source found for the component's address; it may be null when the registry has
        /// no entry for that address.
        /// </summary>
        private readonly IDanteAudioSource source;

        /// <summary>
        /// Stores both values without checks, so a row can be built with a null source and be
        /// filtered out later by ShowRoutablesCommand.ListSources.
        /// </summary>
        public SourceRoutableInfo(Component domain, IDanteAudioSource source)
        {
            this.domain = domain;
            this.source = source;
        }

        /// <summary>
        /// Builds the column layout for source rows. The domain name column calls Lookup on the
        /// manager for each row at tabulation time, so the manager passed here must stay usable for
        /// the life of the tabulator. The last four columns read through Source.TxChannel and then
        /// take a TxChannel member (host device, index, default name, name).
        /// </summary>
        public static Tabulator<SourceRoutableInfo> BuildTabulator(DomainsManager domainsManager)
        {
            return new Tabulator<SourceRoutableInfo>(
                new[]
                {
                    new ColumnDefinition<SourceRoutableInfo>(
                        "domain name",
                        _ => domainsManager.Lookup(_.Domain.Address)),

                    new ColumnDefinition<SourceRoutableInfo>(
                        "address",
                        _ => _.Domain.Address),

                    ColumnDefinition<SourceRoutableInfo>.Build<TxChannel>(
                        "device",
                        _ => _.Source.TxChannel,
                        _ => _.HostDevice),

                    ColumnDefinition<SourceRoutableInfo>.Build<TxChannel>(
                        "tx idx",
                        _ => _.Source.TxChannel,
                        _ => _.Index),

                    ColumnDefinition<SourceRoutableInfo>.Build<TxChannel>(
                        "default name",
                        _ => _.Source.TxChannel,
                        _ => _.DefaultName),
                                
                    ColumnDefinition<SourceRoutableInfo>.Build<TxChannel>(
                        "name",
                        _ => _.Source.TxChannel,
                        _ => _.Name),
                });
        }

        public Component Domain
        {
            get
            {
                return this.domain;
            }
        }

        public IDanteAudioSource Source
        {
            get
            {
                return this.source;
            }
        }
    }

    /////////////////////////////////////////////////////////////////////////

    [System.ComponentModel.Composition.Export(typeof(PRIRORA.DanteRouting.Diagnostics.ICommand))]
    internal sealed class ShowTerminalSlotsCommand : ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>, PRIRORA.DanteRouting.Diagnostics.ICommand
    {
        /// <summary>
        /// Passes the source and destination slot assignment registries from
        /// DanteAudioSlotAssignmentRegistry to the generic base, which is parameterised on the
        /// Dante audio source and destination types.
        /// </summary>
        ShowTerminalSlotsCommand() : base(DanteAudioSlotAssignmentRegistry.Sources, DanteAudioSlotAssignmentRegistry.Dests)
        {
        }

        /// <summary>
        /// Each read builds a new Cmd object; none is cached.
        /// </summary>
        public CmdBase Cmd
        {
            get
            {
                // All three filters are optional, so the command can be given just a domain, a
                // domain and a terminal, or all three. How omitted values are handled is left to
                // CmdCallback.
                return new Cmd(
                    "TERMSLOT",
                    "Displays assignments of Dante routables to terminal slots.",
                    this.CmdCallback,
                    new OptionalArgument(
                        "domainName", "I/O Net Host domain within which to display assignments of Dante audio I/O to terminal slots."),
                    new OptionalArgument(
                        "terminalNumber", "Number of the terminal at the host(s) of interest."),
                    new OptionalArgument(
                        "terminalSlot", "Number of the slot at the terminal(s) of interest."));
            }
        }
    }

    /// <summary>
    /// Lists assignments between Dante routables and I/O domains.
    /// </summary>
    [System.ComponentModel.Composition.Export(typeof(PRIRORA.DanteRouting.Diagnostics.ICommand))]
    internal sealed class ShowRoutablesCommand : PRIRORA.DanteRouting.Diagnostics.ICommand
    {
        /// <summary>
        /// This is the name of the argument that is the name of the I/O Net domain in which to display Dante sources and destinations.
        /// </summary>
        private const string DomainNameArgument = "domainName";

        /// <summary>
        /// This is the name of a flag argument that causes only Dante sources to be displayed.
        /// </summary>
        private const string SourcesArgument = "sources";

        /// <summary>
        /// This is the name of a flag argument that causes only Dante destinations to be displayed.
        /// </summary>
        private const string DestsArgument = "dests";

        /// <summary>
        /// Field initialisers run before the constructor body, so this is already set when the
        /// constructor builds the tabulators from it.
        /// </summary>
        private readonly DomainsManager domainsManager = CoreComponentsImporter.DomainsManager;

        private readonly DanteIoRegistry ioRegistry = DanteIoRegistry.Instance;

        /// <summary>
        /// Built once in the constructor and reused on every run of the command.
        /// </summary>
        private readonly Tabulator<SourceRoutableInfo> sourceTabulator;

        /// <summary>
        /// Built once by DatabaseDesignerActivityQueue.BuildAssistant with the same domains manager
        /// as the source table.
        /// </summary>
        private readonly Tabulator<DatabaseDesignerActivityQueue> destTabulator;

        private ShowRoutablesCommand()
        {
            this.sourceTabulator = SourceRoutableInfo.BuildTabulator(this.domainsManager);
            this.destTabulator = DatabaseDesignerActivityQueue.BuildAssistant(this.domainsManager);
        }

        public CmdBase Cmd
        {
            get
            {
                // The domain name is mandatory, while the 'c' and 'x' switches narrow the output
                // to sources or to destinations.
                return new Cmd(
                    "ROUTables",
                    "Queries associations between Dante routables and I/O Net domains.",
                    this.HandleCommand,
                    new MandatoryArgument(
                        ShowRoutablesCommand.DomainNameArgument,
                        "I/O Net domain within which to display associated Dante routables."),
                    new SwitchArgument(
                        'c',
                        ShowRoutablesCommand.SourcesArgument,
                        "Show source(s)"),
                    new SwitchArgument(
                        'x',
                        ShowRoutablesCommand.DestsArgument,
                        "Show destination(s)"));
            }
        }

        /// <summary>
        /// Console command implemention.
        /// </summary>
        /// <param name="args">Argument values as acquired by the <see cref="PRIRORA.CmdInterp.Cmd">command</see>.</param>
        private void HandleCommand(UserArgumentValues args)
        {
            bool showSources = args.ArgumentIsPresent(ShowRoutablesCommand.SourcesArgument);
            bool showDests = args.ArgumentIsPresent(ShowRoutablesCommand.DestsArgument);

            string domainName;
            // A false return ends the command with no message.
            if (!args.GetValueForArgument(ShowRoutablesCommand.DomainNameArgument, out domainName))
            {
                return;
            }

            var address = this.domainsManager.Resolve(domainName);
            // A fully masked address is taken as a failed resolution, and nothing is listed.
            if (address.IsFullyMasked)
            {
                Console.WriteLine("Error: could not resolve domain name \"{0}\"", domainName);
                return;
            }

            // The two tests together mean that either both switches or neither one show both
            // lists. For example, "-c" alone gives showSources true and showDests false, so only
            // sources print; with no switches both conditions hold.
            if (showSources || !showDests)
            {
                this.ListSources(address);
            }

            if (showDests || !showSources)
            {
                this.ListDests(address);
            }
        }

        /// <summary>
        /// Keeps only nested Component domains whose address is a source. Each one is paired with
        /// the registry entry for its address, and pairs with a null Source are dropped, so
        /// components with no Dante source are never shown.
        /// </summary>
        private void ListSources(Address domainAddress)
        {
            // List sources within specified domain:
            var sourceQuery = this.domainsManager.GetNestedDomains(domainAddress).OfType<Component>().Where(_ => _.Address.IsSource).Select(this.CreateSourceInfo).Where(_ => _.Source != null);
            // Materialising the query once means the count message and the table use the same rows
            // and the lookups are not repeated.
            var sources = sourceQuery.ToArray();
            if (sources.Length == 0)
            {
                // When nothing matches, the domain's looked-up name is reported instead of an
                // empty table.
                Console.WriteLine("No Dante sources found within {0}.", this.domainsManager.Lookup(domainAddress));
                return;
            }

            Console.WriteLine("Found {0} sources:", sources.Length);
            
            // Display results in columns:
            Console.WriteLine(this.sourceTabulator.Tabulate(sources));
        }

        /// <summary>
        /// Follows the same pattern as ListSources for destination addresses. Rows whose
        /// ConnectEmulator is null are dropped.
        /// </summary>
        private void ListDests(Address domainAddress)
        {
            // List destinations within specified domain:
            var destQuery = this.domainsManager.GetNestedDomains(domainAddress).OfType<Component>().Where(_ => _.Address.IsDestination).Select(this.CreateDestInfo).Where(_ => _.ConnectEmulator != null);
            // Evaluated once so the printed count and the tabulated rows agree.
            var dests = destQuery.ToArray();
            if (dests.Length == 0)
            {
                Console.WriteLine("No Dante dests found within {0}.", this.domainsManager.Lookup(domainAddress));
                return;
            }

            Console.WriteLine("Found {0} dests:", dests.Length);
            
            // Display results in columns:
            Console.WriteLine(this.destTabulator.Tabulate(dests));
        }

        /// <summary>
        /// GetByAddress may yield null for an address with no Dante source. The caller's filter on
        /// Source removes such rows.
        /// </summary>
        private SourceRoutableInfo CreateSourceInfo(Component component)
        {
            return new SourceRoutableInfo(component, this.ioRegistry.Sources.GetByAddress(component.Address));
        }

        /// <summary>
        /// Pairs the component with the registry's destination entry for its address. ListDests
        /// then discards rows whose ConnectEmulator is null.
        /// </summary>
        private DatabaseDesignerActivityQueue CreateDestInfo(Component component)
        {
            return new DatabaseDesignerActivityQueue(component, this.ioRegistry.Dests.GetByAddress(component.Address));
        }
    }
}
