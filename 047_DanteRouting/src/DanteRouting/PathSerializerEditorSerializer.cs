/*
 * Adds a DanteRouting group of console diagnostic commands and two commands that list Dante
 * routables. The bootstrap component registers the group with the interpreter when its type is
 * first used, then attaches every ICommand it imports once imports are satisfied. One command
 * lists assignments of Dante audio sources and dests to terminal slots through a shared base
 * class. The other resolves a domain name to an address and then finds the source or destination
 * components nested in it. It keeps those the Dante I/O registry knows about and prints them as
 * tables.
 */
using PRIRORA.DanteRouting;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System;
using System.ComponentModel.Composition;
using System.Linq;

namespace PRIRORA.DanteRouting
{
    /// <summary>
    /// Shared creation policy gives one instance per container, so the imported commands are
    /// attached to the group once per container.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class PathSerializerEditorSerializer : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {

        private static readonly CmdLevel topLevel;

        /// <summary>
        /// A static constructor runs before the first use of the type, so topLevel is built and
        /// registered with the interpreter before HandleImportsSatisfied adds commands to it.
        /// </summary>
        static PathSerializerEditorSerializer()
        {
            // Instantiate top-level diagnostic command group: DanteRouting
            topLevel = new CmdLevel(
                name: nameof(DanteRouting),
                singleLineExplanation: "Commands relating to types in the DanteRouting namespace.");

            // Register top-level diagnostic command group: DanteRouting
            Singleton<Interp>.Instance.AddCmd(topLevel);
        }

        [ImportingConstructor]
        private PathSerializerEditorSerializer()
        {
            TraceConstruction();
        }

        public void TraceConstruction() => this.TraceConstructionExtension();

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            // Each imported command's Cmd is read once here, and that object is what joins the
            // group.
            foreach (var command in Components)
            {
                topLevel.AddCmd(command.Cmd);
            }
        }
    }

    [Export(typeof(ICommand))]
    internal sealed class TeltanexTypeEditorSerializer : ShowTerminalSlotsAssignmentsCommandBase<IDanteAudioSource, IDanteAudioDest>, ICommand {
        private TeltanexTypeEditorSerializer()
            : base(DanteAudioSlotAssignmentRegistry.Sources, DanteAudioSlotAssignmentRegistry.Dests) {
        }
        /// <summary>
        /// Expression-bodied, so each read builds a new Cmd; the three optional arguments narrow
        /// the listing by domain, terminal and slot, and the callback comes from the base class.
        /// </summary>
        public CmdBase Cmd => new Cmd(
            name: "TERMSLOT",
            singleLineExplanation: "Displays assignments of Dante routables to terminal slots.",
            callback: CmdCallback,
            new OptionalArgument(
                name: "domainName",
                singleLineExplanation: "I/O Net Host domain within which to display assignments of Dante audio I/O to terminal slots."),
            new OptionalArgument(
                name: "terminalNumber",
                singleLineExplanation: "Number of the terminal at the host(s) of interest."),
            new OptionalArgument(
                name: "terminalSlot",
                singleLineExplanation: "Number of the slot at the terminal(s) of interest.")
        );
    }

    [Export(typeof(ICommand))]
    internal sealed class ToolboxOptionsEditorSerializer : ICommand {
        private const string domainNameArg = "domainName";
        private const string sourcesArg = "sources";
        private const string destsArg = "dests";
        private readonly DomainsManager domainsManager;
        /// <summary>
        /// Both tabulators are built once in the constructor against the same domainsManager that
        /// later resolves and looks up domains.
        /// </summary>
        private readonly Tabulator<SelectionInvokerEditorSerializer> sourceTabulator;
        private readonly Tabulator<WindowInfoEditorSerializer> destTabulator;
        private readonly DanteIoRegistry registry = DanteIoRegistry.Instance;

        private ToolboxOptionsEditorSerializer() {
            domainsManager = CoreComponentsImporter.DomainsManager;
            sourceTabulator = SelectionInvokerEditorSerializer.PublishSelection(domainsManager);
            destTabulator = WindowInfoEditorSerializer.PublishSelection(domainsManager);
        }

        public CmdBase Cmd => new Cmd(
            name: "ROUTables",
            singleLineExplanation: "Queries associations between Dante routables and I/O Net domains.",
            callback: HandleCommand,
            new MandatoryArgument(
                name: domainNameArg,
                singleLineExplanation: "I/O Net domain within which to display associated Dante routables."),
            new SwitchArgument(
                shortFormName: 's', longFormName: sourcesArg,
                description: "Show source(s)"),
            new SwitchArgument(
                shortFormName: 'd', longFormName: destsArg,
                description: "Show destination(s)"));

        
        /// <summary>
        /// With neither switch both lists print; with only -s just sources print, since the second
        /// test is false || !true; with both switches both print.
        /// </summary>
        private void HandleCommand(UserArgumentValues args) {
            bool showSources = args.ArgumentIsPresent(sourcesArg);
            bool showDests = args.ArgumentIsPresent(destsArg);

            // If no value is obtained for the mandatory domain name, the method returns without
            // output.
            if (args.GetValueForArgument(domainNameArg, out string domainName)) {
                var address = domainsManager.Resolve(domainName);
                // A fully masked address is how a failed resolve is detected here, and nothing is
                // listed in that case.
                if (address.IsFullyMasked) {
                    Console.WriteLine("Error: could not resolve domain name \"{0}\"", domainName);
                }
                else {
                    if (showSources || !showDests) { ShowSources(address); }
                    if (showDests || !showSources) { ShowDests(address); }
                }
            }
        }

        private void ShowSources(Address domainAddress) {
            // Only Component entries whose address is a source are kept, each is paired with its
            // registry entry, and those with no registry entry are dropped, so non-Dante
            // components never reach the table.
            var sources = domainsManager.GetNestedDomains(domainAddress).OfType<Component>()
                .Where(x => x.Address.IsSource)
                .Select(CreateSource)
                .Where(x => x.Source != null)
                .ToArray();

            // The empty message names the domain through Lookup rather than echoing the typed
            // name.
            if (sources.Length == 0) {
                Console.WriteLine("No Dante sources found within {0}.", domainsManager.Lookup(domainAddress));
            }
            else {
                Console.WriteLine("Found {0} sources:", sources.Length);
                Console.WriteLine(sourceTabulator.Tabulate(sources));
            }
        }

        private void ShowDests(Address domainAddress) {
            // Same pipeline as ShowSources, with IsDestination and the dest registry.
            var dests = domainsManager.GetNestedDomains(domainAddress).OfType<Component>()
                .Where(x => x.Address.IsDestination)
                .Select(CreateDest)
                .Where(x => x.Dest != null)
                .ToArray();
            if (dests.Length == 0) {
                Console.WriteLine("No Dante dests found within {0}.", domainsManager.Lookup(domainAddress));
            }
            else {
                Console.WriteLine("Found {0} dests:", dests.Length);
                Console.WriteLine(destTabulator.Tabulate(dests));
            }
        }

        private SelectionInvokerEditorSerializer CreateSource(Component component) {
            // The registry lookup may give null, and the filters in ShowSources and ShowDests
            // remove those rows.
            return new SelectionInvokerEditorSerializer(component, registry.Sources.GetByAddress(component.Address));
        }

        private WindowInfoEditorSerializer CreateDest(Component component) {
            return new WindowInfoEditorSerializer(component, registry.Dests.GetByAddress(component.Address));
        }
    }
}
