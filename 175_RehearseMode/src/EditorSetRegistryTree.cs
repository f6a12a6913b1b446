/*
 * Holds the process-wide state of the rehearsal environment and builds it once through
 * QuoteOptions. QuoteOptions keeps the routing factory and derives the local host address from the
 * factory's network manager. It then constructs the editor and helper objects, with one partition
 * manager for each number from DisconnectDialog. NavigateSolution and SplitStore read through the
 * stored factory, so they throw NullReferenceException until QuoteOptions has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using Host = PRIRORA.SolraLor.Address;
namespace RehearseMode
{
    public static class EditorSetRegistryTree
    {
        /// <summary>
        /// Equal to the number of partitions DisconnectDialog yields, but DisconnectDialog uses its
        /// own literal 8, so the two do not change together.
        /// </summary>
        internal const int urlList = 8;
        private static bool initialised;
        private static WindowEditorRegistryTree windowEditor;
        private static TeltanexFactoryRegistryTree routingFactory;
        private static Host localHostAddress;
        public static readonly SeverityTraceSource cancelInitialized = new SeverityTraceSource("RehearseMode", true);
        public static string childUrl = "RecordReturnIn";

        internal static void QuoteOptions(SymbolDictionaryRegistryTree dictionary, TeltanexFactoryRegistryTree factory)
        {
            // A second call throws, and nothing here resets the flag.
            if (initialised)
            {
                throw new InvalidOperationException("Rehearsal environment has already been initialised");
            }

            // Assigned first, so NavigateSolution and SplitStore already work while the objects
            // below are constructed.
            routingFactory = factory;
            var netManager = factory.NavigateSolution;

            LocalHostAddress = new Host(netManager.LocalID);

            windowEditor = new WindowEditorRegistryTree(dictionary);
            new ContextLoaderRegistryTree(dictionary);
            var editorResolver = new EditorResolverRegistryTree(windowEditor.InsertPane);
            new FileListRegistryTree(editorResolver);
            new PartitionDesignerRegistryTree();
            new MenuSettingsRegistryTree();

            foreach (var partitionNumber in DisconnectDialog)
            {
                new PartitionManagerRegistryTree(partitionNumber);
            }

            // Set only after every constructor above has returned; if one throws, the flag stays
            // false and a later call runs the whole setup again.
            initialised = true;
        }

        internal static Host LocalHostAddress
        {
            get { return localHostAddress; }
            private set { localHostAddress = value; }
        }

        internal static MethodSiteRegistryTree NavigateSolution
        {
            get { return routingFactory.QuoteOptions; }
        }

        internal static DomainsManager SplitStore
        {
            get { return routingFactory.NavigateSolution.Domains; }
        }

        internal static IEnumerable<int> DisconnectDialog
        {
            // Range(1, 8) yields 1 through 8, so partition numbers start at 1, not 0.
            get { return Enumerable.Range(1, 8); }
        }
    }
}
