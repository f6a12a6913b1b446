using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace DspIO
{
    /// <summary>
    /// Provides methods to navigate a network of DSP cards from a given I/O Net domain.
    /// </summary>
    internal abstract class NodeDesigner
    {
        /// <summary>
        /// Argument names shared by both commands, so the parsing code and the registered options
        /// always use the same keys.
        /// </summary>
        public const string childHandler = "domainName";
        public const string sessionPosition = "sources";
        public const string idInstance = "dests";

        private readonly LineInvoker component;
        private readonly MenuItemList<TextFileQueue>.AssemblyInvoker sourceInvoker;
        private readonly MenuItemList<AssistantTree>.AssemblyInvoker destinationInvoker;

        protected NodeDesigner(LineInvoker component)
        {
            this.component = component;
            // Both invokers are built from the collections of the same component, so lookups and
            // the source and destination lists come from one store.
            sourceInvoker = new MenuItemList<TextFileQueue>.AssemblyInvoker(this.Exit.RebuildStore);
            destinationInvoker = new MenuItemList<AssistantTree>.AssemblyInvoker(this.Exit.AttachAssistant);
        }

        /// <summary>
        /// Read again on every access, so each query uses whatever network manager the router
        /// currently exposes.
        /// </summary>
        public static NetManager UnregisterProcess { get { return Router.ShowMenuItem.SelectAction; } }
        public LineInvoker Exit { get { return component; } }

        public MenuItemList<TextFileQueue>.AssemblyInvoker ToggleConnection { get { return sourceInvoker; } }
        public MenuItemList<AssistantTree>.AssemblyInvoker UncheckAddin { get { return destinationInvoker; } }

        /// <summary>
        /// Gets the DSP sources of the components nested within the given domain.
        /// </summary>
        public IEnumerable<MenuItemList<TextFileQueue>> IncreasePane(Address address)
        {
            // Only nested domains whose address is a component are kept, which filters out
            // intermediate domains that map to no card input.
            var domains = UnregisterProcess.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Source, Signals.None);
            // Duplicates can appear when several nested domains resolve to the same item; Distinct
            // keeps each one once, in order of first appearance.
            return domains.Where(domain => domain.Address.IsComponent).Select(ToggleConnection.DetachMenu).RebuildNode().Distinct(); // Select Distinct() removes possible duplicates
        }
        /// <summary>
        /// Gets the DSP destinations of the components nested within the given domain.
        /// </summary>
        public IEnumerable<MenuItemList<AssistantTree>> DisconnectBookmark(Address address)
        {
            var domains = UnregisterProcess.GetNestedDomains(address, RoutingAssignerArgs.IoStyle.Destination, Signals.None);
            // Same filtering and deduplication as for sources, but over the destination side.
            return domains.Where(domain => domain.Address.IsComponent).Select(UncheckAddin.DetachMenu).RebuildNode().Distinct(); // Select Distinct() removes possible duplicates
        }
    }
}
