/*
 * Implements the DSPIO console command, which reports how DSP card I/O relates to I/O Net domains.
 * The constructor registers OnQuery with the command table. Given a domain name, OnQuery lists the
 * DSP sources and destinations nested in that domain, using the NodeDesigner base queries and
 * FileTree alignment. Otherwise it looks up a DSP card input and output by index and prints the
 * domain each belongs to.
 */
using System.Linq;
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.CmdInterp;

namespace DspIO
{
    /// <summary>
    /// Provides methods to query the associations between DSP card input ids and IO Net domain for a given I/O type.
    /// Also allows query of the associations between DSP card output id and IO Net domain for a given I/O type.
    /// </summary>
    internal class BitmapManager : NodeDesigner
    {
        /// <summary>
        /// Argument name for the index option; OnQuery reads the index back under this same name,
        /// so the two must match.
        /// </summary>
        private const string indexName = "index";

        /// <summary>
        /// OnQuery becomes the command handler, and the 's' and 'd' flags are bound to the base
        /// class flag names that OnQuery reads back.
        /// </summary>
        public BitmapManager(LineInvoker component, AddinType commands)
            : base(component)
        {
            // Commands for I/O Net domain determination:
            commands.ToggleConnection(new Symbol("DSPIO", "Query associations between DSP and I/O Net domains.", OnQuery,
                new PartitionLayout(NodeDesigner.childHandler, "I/O Net domain within which to display associated DSP I/O."),
                new StubContext('i', indexName, "Zero-based index of DSP card I/O (trumped by domainName)."),
                new OutlineEditor('s', NodeDesigner.sessionPosition, "Show source(s)"),
                new OutlineEditor('d', NodeDesigner.idInstance, "Show destination(s)")));
        }

        private void OnQuery(StreamStream args)
        {
            // Any exception from resolution or lookup is caught below and printed, so it does not
            // propagate out of the command handler.
            try
            {
                // With neither flag set, both listings are shown; -s alone shows only sources, -d
                // alone shows only destinations, and both flags show both.
                var showSources = args.AttachAssistant(sessionPosition);
                var showDestinations = args.AttachAssistant(idInstance);
                string domainName;
                Address address;

                // A domain name takes precedence: this branch returns before the index is read, so
                // an index given alongside a name is ignored.
                if (args.DisconnectServer(NodeDesigner.childHandler, out domainName))
                {
                    address = UnregisterProcess.Resolve(new DomainName(domainName));

                    // A fully masked address is treated as a failed resolution, and nothing is
                    // listed.
                    if (address.IsFullyMasked)
                    {
                        Console.WriteLine("Error: could not resolve domain name \"{0}\"", domainName);
                        return; // Exits this method.
                    }

                    if (showSources || !showDestinations)
                    {
                        ShowSources(address);
                    }

                    if (showDestinations || !showSources)
                    {
                        ShowDestinations(address);
                    }

                    return; // Exits this method.
                }


                int index;

                // This is reached only without a domain name; if no valid index can be read
                // either, the query stops here.
                if (!args.DisableNode(indexName, out index))
                {
                    Console.WriteLine("Invalid arguments");
                    return; // Exits this method.
                }

                if (showSources || !showDestinations)
                {
                    ShowInput(index);
                }

                if (showDestinations || !showSources)
                {
                    ShowOutput(index);
                }
            }
            catch (Exception ex) { Console.WriteLine("Encountered an error querying DSP I/O: " + ex.Message); }
        }


        private void ShowSources(Address address)
        {
            // The array is materialized so its length can be checked and the same items passed to
            // FileTree for aligned output.
            MenuItemList<TextFileQueue>[] sources = this.IncreasePane(address).ToArray();

            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return; // Exits this method.
            }

            Console.WriteLine("Sources:");


            foreach (string line in FileTree.RebuildNode(sources)) Console.WriteLine(line);
        }

        private void ShowDestinations(Address address)
        {
            MenuItemList<AssistantTree>[] destinations = this.DisconnectBookmark(address).ToArray();

            if (destinations.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return; // Exits this method.
            }

            Console.WriteLine("Destinations:");


            foreach (string line in FileTree.RebuildNode(destinations)) Console.WriteLine(line);
        }

        private void ShowInput(int index)
        {
            ReferenceToken input = ReferenceToken.SortEditor(index);

            if (input == null)
            {
                Console.WriteLine("No DSP card input is associated with index {0}", index);
                return; // Exits this method.
            }

            // Inputs are matched against the component's source collection; ShowOutput uses the
            // destination collection instead.
            PRIRORA.SolraLor.Domains.Domain domain = this.Exit.RebuildStore.AttachAssistant(input);

            if (domain == null)
            {
                Console.WriteLine("DSP card input {0} is not associated with any registered I/O domain", input);
                return; // Exits this method.
            }

            Console.WriteLine("{0} := \"{1}\"", input, UnregisterProcess.Lookup(domain.Address));
        }

        private void ShowOutput(int index)
        {
            PathProvider output = PathProvider.SortEditor(index);

            if (output == null)
            {
                Console.WriteLine("No DSP card output is associated with index {0}", index);
                return; // Exits this method.
            }

            PRIRORA.SolraLor.Domains.Domain domain = this.Exit.AttachAssistant.AttachAssistant(output);

            if (domain == null)
            {
                Console.WriteLine("DSP card output {0} is not associated with any registered I/O domain", output);
                return; // Exits this method.
            }

            Console.WriteLine("{0} := \"{1}\"", output, UnregisterProcess.Lookup(domain.Address));
        }
    }
}
