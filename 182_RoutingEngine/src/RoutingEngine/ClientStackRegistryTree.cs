/*
 * Provides the MAKE console command, which makes routes between a source and a destination.
 * InsertPane builds the descriptor with positional source and destination options, a 'c' option
 * for the client and an 'r' replace flag, all bound to ExecuteMake. ExecuteMake turns the
 * arguments into a pair of endpoints, either by parsing both as addresses or by resolving them as
 * domain names through ControlLayoutRegistryTree.QuoteOptions. It then hands the endpoints to the
 * router and prints the joined results. Every failure is printed rather than thrown.
 */
using PRIRORA.SolraLor;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using System;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    sealed class ClientStackRegistryTree {
        /// <summary>
        /// These names are used both in the descriptor and in the argument lookups, so a rename
        /// must keep the two in step.
        /// </summary>
        const string SourceOption = "source", DestinationOption = "destination",
            ClientOption = "client", ReplaceOption = "replace";

        readonly TeltanexFactoryRegistryTree router;

        public ClientStackRegistryTree(TeltanexFactoryRegistryTree router) {
            this.router = router;
        }

        public TeltanexScope InsertPane { get {
                const string COMMAND = "MAKE";
                var command = @"Make routes between sources and destinations.";
                StoreSet action = ExecuteMake;
                var definitions = new SolutionLoader[]
                {
                new ComponentCollection(SourceOption,
                    "Domain name or address of the source " +
                    "('host.subhost.slot.name[.component]')."),
                new ComponentCollection(DestinationOption,
                    "Domain name or address of the destination " +
                    "('host.subhost.slot.name[.component]')."),
                new DockingPaneEventArgs('c', ClientOption,
                    "Domain name or host ID of the client of the route " +
                        "(local host if not specified)."),
                new SelectionConverter('r', ReplaceOption,
                    @"Whether to replace existing routes automatically if necessary.")
                };
                return new TeltanexScope(COMMAND, command, action, definitions);
            }
        }

        void ExecuteMake(IconDesigner arguments) {
            try {
                string source, destination, client;
                arguments.QuoteOptions(SourceOption, out source);
                arguments.QuoteOptions(DestinationOption, out destination);
                // When no client is given, the local name of the router's network is used, which
                // matches the option's help text.
                if (!arguments.QuoteOptions(ClientOption, out client)) {
                    client = router.NavigateSolution.LocalName;
                }

                var replace = arguments.LoadControl(ReplaceOption);

                PathEditorRegistryTree endpoints;
                // If the source parses as an address, the destination must parse as one too. A
                // source address paired with a destination domain name fails here instead of
                // falling back to name resolution.
                if (Address.TryParse(source, out var scrAddress)) {
                    if (!Address.TryParse(destination, out var destAddress)) {
                        Console.WriteLine(" Failed to resolve {0} and {1} for {2}.", source, destination, client);
                        return;
                    }
                    // On this path the client and replace options are not passed on.
                    endpoints = new PathEditorRegistryTree(scrAddress, destAddress);
                } else 
                {
                    // Name resolution is requested for the network layer and carries the client
                    // and the replace flag.
                    var request = new EmulatorCollectionRegistryTree(new DomainName(source), new DomainName(destination))
                    {
                        ClientName = new DomainName(client), Layer = Layers.Network, Replace = replace
                    };
                    var result = ControlLayoutRegistryTree.QuoteOptions(router, request, out endpoints);

                    if (result != Result.Ok) {
                        Console.WriteLine(" Failed to resolve {0} and {1} for {2}" +
                            "; returned: {3}", source, destination, client, result);
                        return;
                    }
                }

                // Making routes can return several results; they are joined, separated by commas,
                // into one status line.
                var results = router.QuoteOptions.SplitStore(endpoints);
                // For results r1, r2 and r3 the status reads "r1, r2, r3"; with no results it is
                // empty.
                var status = new System.Text.StringBuilder();
                foreach (var r in results) {
                    status.Append(status.Length > 0 ? ", " : "").Append(r);
                }
                Console.WriteLine(" Make route between {0} and {1}; returned: {2}", source, destination, status);
            }
            catch (Exception ex)
            {
                Console.WriteLine(" Encountered an error making route: {0}", ex.Message);
            }
        }
    }
}
