/*
 * Provides console commands that report how DSP audio I/O maps onto I/O network domains.
 * DomainService is exported through MEF, and its importing constructor does all the setup work: it
 * builds helper objects and registers a terminal-slot display command on the routing command
 * model. StoreSite registers a "DSPIO" command. Its handler either resolves a domain name and
 * lists the component sources and destinations nested under it, or finds a DSP card input or
 * output by index and prints the domain it maps to. FileEventArgs creates the network and its two
 * scopes once, in its constructor, and the queries reuse them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace DspIO
{
    internal static class PathService
    {
        public const int resultNone = 0;

        /// <summary>
        /// The second constructor argument is always 0 here, so every invoker made through this
        /// extension starts from the same value.
        /// </summary>
        public static RoutingEngine.NetworkInvokerRegistryTree<TItem> ToInvoker<TItem>(this TItem item) where TItem : class, RoutingEngine.ImageTypeRegistryTree
        {
            return new RoutingEngine.NetworkInvokerRegistryTree<TItem>(item, 0);
        }
    }

    /// <summary>
    /// Holds a fixed index plus an optional selected value. Select and ClearSelection report true
    /// and call OnSelectionChanged only when the stored state actually changes, so a subclass gets
    /// exactly one notification per real change.
    /// </summary>
    public abstract class SelectionStream
    {
        public const int NoSelection = -1;

        readonly private int index;

        /// <summary>
        /// Null means nothing is selected. Selection then reports -1, so a caller that could
        /// legitimately select -1 must check HasSelection to tell the two cases apart.
        /// </summary>
        private Nullable<int> selection;

        protected internal SelectionStream(int index)
        {
            this.index = index;
        }

        public int Index
        {
            get { return this.index; }
        }

        public bool HasSelection
        {
            get { return this.selection.HasValue; }
        }

        public int Selection
        {
            get
            {
                return !this.selection.HasValue ? NoSelection : this.selection.Value;
            }
        }

        /// <summary>
        /// Repeating the current value is a no-op. For example, Select(3) returns true and
        /// notifies, a second Select(3) returns false silently, and Select(4) returns true again.
        /// </summary>
        public bool Select(int value)
        {
            if (this.selection.HasValue && this.selection.Value == value)
            {
                return false;
            }

            this.selection = new Nullable<int>(value);

            OnSelectionChanged();

            return true;
        }

        /// <summary>
        /// On an empty selection this returns false and raises no notification.
        /// </summary>
        public bool ClearSelection()
        {
            if (!this.selection.HasValue)
            {
                return false;
            }

            this.selection = new Nullable<int>();

            OnSelectionChanged();

            return true;
        }

        protected virtual void OnSelectionChanged()
        {
        }
    }

    internal abstract class FileEventArgs
    {
        public const string DomainNameOption = "domainName";
        public const string SourcesOption = "sources";
        public const string DestsOption = "dests";

        readonly private NetworkConverterRegistryTree network;

        readonly private ConfigDictionary<MenuSerializerRegistryTree>.ImageScope sourceScope;
        readonly private ConfigDictionary<OutlineFactoryRegistryTree>.ImageScope destinationScope;

        /// <summary>
        /// The scopes read Network.Sources and Network.Dests through the property, so the network
        /// field must be assigned before they are built.
        /// </summary>
        protected FileEventArgs(NetworkConverterRegistryTree network)
        {
            this.network = network;
            sourceScope = new ConfigDictionary<MenuSerializerRegistryTree>.ImageScope(Network.Sources);
            destinationScope = new ConfigDictionary<OutlineFactoryRegistryTree>.ImageScope(Network.Dests);
        }

        public PRIRORA.SolraLor.Domains.DomainsManager Domains
        {
            get { return this.network.LoadControl; }
        }

        public NetworkConverterRegistryTree Network
        {
            get
            {
                return this.network;
            }
        }

        public ConfigDictionary<MenuSerializerRegistryTree>.ImageScope SourceScope
        {
            get { return this.sourceScope; }
        }

        public ConfigDictionary<OutlineFactoryRegistryTree>.ImageScope DestinationScope
        {
            get { return this.destinationScope; }
        }

        /// <summary>
        /// Finds source-style domains nested under the address with no signal filter, and keeps
        /// only those whose address is a component. Each one is mapped through SourceScope, and
        /// Distinct drops repeats by the element type's equality. The query is deferred, so nothing
        /// runs until the caller enumerates it, and each enumeration queries the domains again.
        /// </summary>
        public IEnumerable<ConfigDictionary<MenuSerializerRegistryTree>> QuerySources(PRIRORA.SolraLor.Address address)
        {
            const PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle style = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Source;
            const PRIRORA.SolraLor.Signals signals = PRIRORA.SolraLor.Signals.None;

            var sources = from source in this.Domains.GetNestedDomains(address, style, signals)
                    where source.Address.IsComponent
                    select this.SourceScope.DetachBookmark(source);

            return Utils.ProcessEventArgsStubLoader.TestStream<ConfigDictionary<MenuSerializerRegistryTree>>(sources).Distinct();
        }

        /// <summary>
        /// Mirrors QuerySources, using the destination style and DestinationScope instead.
        /// </summary>
        public IEnumerable<ConfigDictionary<OutlineFactoryRegistryTree>> QueryDestinations(PRIRORA.SolraLor.Address address)
        {
            const PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle style = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Destination;
            const PRIRORA.SolraLor.Signals signals = PRIRORA.SolraLor.Signals.None;

            var dests = from dest in this.Domains.GetNestedDomains(address, style, signals)
                       where dest.Address.IsComponent
                       select this.DestinationScope.DetachBookmark(dest);

            return Utils.ProcessEventArgsStubLoader.TestStream<ConfigDictionary<OutlineFactoryRegistryTree>>(dests).Distinct();
        }
    }

    [Export(typeof(Utils.SymbolContextStubLoader))]
    internal sealed class DomainService : Utils.SymbolContextStubLoader
    {
        /// <summary>
        /// MEF calls this private constructor and supplies all four parts. The service exposes no
        /// members, so all of its effect happens here, during composition.
        /// </summary>
        [ImportingConstructor]
        private DomainService(RoutingEngine.WindowTreeRegistryTree routing, CommandQueueRegistryTree commands, NetworkConverterRegistryTree network, ProjectOptionsRegistryTree options)
        {
            var model = routing.CmdLevel;

            // The new instance is not stored, so any lasting effect has to come from its
            // constructor.
            new StubLoaderRegistryTree(commands, network, model);
            model.HideMethod(new StubContext(commands.CopyBookmark.NavigateSolution, options).TerminalSlotsCommand);
        }
    }

    public static class MenuItemTree
    {
        /// <summary>
        /// OrderByDescending is stable, so among strings of equal maximum length the earliest one
        /// wins. An empty sequence yields null, and a null element throws when its Length is read.
        /// </summary>
        public static string Longest(this IEnumerable<string> values)
        {
            return values.OrderByDescending(value => value.Length).FirstOrDefault();
        }
    }

    sealed class StubContext : RoutingEngine.DatabaseTreeRegistryTree<MenuSerializerRegistryTree, OutlineFactoryRegistryTree>
    {
        public StubContext(PRIRORA.SolraLor.NetManager manager, ProjectOptionsRegistryTree options)
            : base(manager, options.DetachBookmark, options.JoinAspect)
        { }

        /// <summary>
        /// A fresh command object is built on every read. Its handler is the base class's
        /// DisconnectDialog, and it declares three named parameters.
        /// </summary>
        public PRIRORA.CmdInterp.ToolbarStream TerminalSlotsCommand
        {
            get
            {
                return new PRIRORA.CmdInterp.TeltanexScope("DSPTERMinalSLOTs", "Displays assignments of DSP audio IO to terminal slots.", this.DisconnectDialog,
                        new PRIRORA.CmdInterp.PathHelper("domainName", "I/O Net Host domain within which to display assignments of DSP audio I/O to terminal slots."),
                        new PRIRORA.CmdInterp.PathHelper("terminalNumber", "Number of the terminal at the host(s) of interest."),
                        new PRIRORA.CmdInterp.PathHelper("terminalSlot", "Number of the slot at the terminal(s) of interest."));
            }
        }
    }

    class StoreSite : FileEventArgs
    {
        const string IndexOption = "index";

        public StoreSite(NetworkConverterRegistryTree network, PRIRORA.CmdInterp.SymbolScope commands)
            : base(network)
        {
            var model = commands;

            // Registers the command with a domainName parameter, an index option (-i) and two show
            // flags (-s, -d). The help text notes that domainName overrides the index.
            model.HideMethod(new PRIRORA.CmdInterp.TeltanexScope("DSPIO", "Query associations between DSP and I/O Net domains.", this.ProcessSolution,
                new PRIRORA.CmdInterp.PathHelper(DomainNameOption, "I/O Net domain within which to display associated DSP I/O."),
                new PRIRORA.CmdInterp.DockingPaneEventArgs('i', IndexOption, "Zero-based index of DSP card I/O (trumped by domainName)."),
                new PRIRORA.CmdInterp.SelectionConverter('s', SourcesOption, "Show source(s)"),
                new PRIRORA.CmdInterp.SelectionConverter('d', DestsOption, "Show destination(s)")));
        }

        private void ProcessSolution(PRIRORA.CmdInterp.IconDesigner args)
        {
            try
            {
                var showSources = args.LoadControl(SourcesOption);
                var showDests = args.LoadControl(DestsOption);
                string domainName;

                PRIRORA.SolraLor.Address address;

                // When a domain name is supplied, the index option is never read and the method
                // returns after listing.
                if (args.QuoteOptions(DomainNameOption, out domainName))
                {
                    address = Domains.Resolve(new PRIRORA.SolraLor.DomainName(domainName), PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.None);

                    // An address that comes back fully masked is treated as a failed resolution.
                    if (address.IsFullyMasked)
                    {
                        Console.WriteLine(@"Error: could not resolve domain name ""{0}""", domainName);
                        return;
                    }

                    // With neither flag set, both conditions hold and both lists print. With only
                    // -s set, only sources print. With both flags set, both print.
                    if (showSources || !showDests)
                        ListSources(address);

                    if (showDests || !showSources)
                        ListDestinations(address);

                    return;
                }

                Int32 index;

                // This line is reached only without a domain name. If the index is also missing or
                // invalid, nothing is queried.
                if (!args.DisconnectDialog(IndexOption, out index))
                {
                    Console.WriteLine("Invalid arguments");
                    return;
                }

                if (showSources || !showDests)
                    ShowInput(index);

                if (showDests || !showSources)
                    ShowOutput(index);
            }
            catch (Exception ex)
            {
                // Any exception from resolving, querying or lookup is reduced to one console
                // message instead of propagating out of the command handler.
                Console.WriteLine(@"Encountered an error querying DSP I/O: {0}", ex.Message);
            }
        }

        private void ListSources(PRIRORA.SolraLor.Address address)
        {
            const string sNone = "No sources.";

            // Materialising the deferred query once means the empty check and the printing see the
            // same results, and the domains are queried only once.
            var sources = QuerySources(address).ToArray();

            if (sources.Length == 0)
            {
                Console.WriteLine(sNone);
                return;
            }

            Console.WriteLine("Sources:");

            // The foreach loop casts each converted element to string before printing it.
            foreach (string source in AssemblyDesignerRegistryTree.TestStream<MenuSerializerRegistryTree>(sources))
                Console.WriteLine(source);
        }

        private void ListDestinations(PRIRORA.SolraLor.Address address)
        {
            const string sNone = "No destinations.";

            var dests = QueryDestinations(address).ToArray();

            if (dests.Length == 0)
            {
                Console.WriteLine(sNone);
                return;
            }

            Console.WriteLine("Destinations:");

            foreach (string dest in AssemblyDesignerRegistryTree.TestStream<OutlineFactoryRegistryTree>(dests))
                Console.WriteLine(dest);
        }

        private void ShowInput(Int32 index)
        {
            const string sNone = "No DSP card input is associated with index {0}";

            // A null result means no card input exists at that index.
            LineSerializerRegistryTree inputCard = LineSerializerRegistryTree.FindActivity(index);

            if (inputCard == null)
            {
                Console.WriteLine(sNone, index);
                return;
            }

            const string sUnobtainable = "DSP card input {0} is not associated with any registered I/O domain";

            // A null domain means the card exists but is not mapped to a source domain. This is
            // reported separately from an unknown index.
            var domain = Network.Sources.SplitStore(inputCard);

            if (ReferenceEquals(domain, null))
            {
                Console.WriteLine(sUnobtainable, inputCard);
                return;
            }

            // Prints the card, then ":=", then the domain name looked up from the mapped domain's
            // address, in quotes.
            Console.WriteLine(@"{0} := ""{1}""", inputCard, Domains.Lookup(domain.Address));
        }

        private void ShowOutput(Int32 index)
        {
            const string sNone = "No DSP card output is associated with index {0}";

            // Mirrors ShowInput, but resolves the card against Network.Dests instead of Sources.
            MemoryConverterRegistryTree outputCard = MemoryConverterRegistryTree.FindActivity(index);

            if (outputCard == null)
            {
                Console.WriteLine(sNone, index);
                return;
            }

            const string sUnobtainable = "DSP card output {0} is not associated with any registered I/O domain";

            var domain = Network.Dests.SplitStore(outputCard);

            if (ReferenceEquals(domain, null))
            {
                Console.WriteLine(sUnobtainable, outputCard);
                return;
            }

            Console.WriteLine(@"{0} := ""{1}""", outputCard, Domains.Lookup(domain.Address));
        }
    }
}
