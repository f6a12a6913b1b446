/*
 * Implements the ROUTables console command, which reports which DSP routables are tied to an I/O
 * Net domain or to an OCP soundcard I/O index. The command callback reads the arguments and then
 * takes one of two paths. Given a domain name, it resolves the name to an address and lists nested
 * sources and destinations through the base class queries. Given an index, it looks up a card
 * input or output and prints the domain it is registered under. Every outcome, including failures
 * and caught exceptions, is written to the console rather than returned.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace DspIO
{
    internal class AddinSettingsEditorSerializer : PartitionSiteEditorSerializer
    {
        /// <summary>
        /// Key under which the -i switch value is declared in AllocateEditor and read back in
        /// LoadAssistant, so both uses stay in step.
        /// </summary>
        private const string uriCache = "index";

        internal AddinSettingsEditorSerializer(DspIoRegistry registry)
            : base(registry)
        {
        }

        /// <summary>
        /// A new command object is built on each get. The domainName, sources and dests keys come
        /// from the base class, so they match the keys LoadAssistant reads.
        /// </summary>
        public CmdBase AllocateEditor
        {
            get
            {
                return new Cmd("ROUTables",
                    "Queries associations between DSP routables and I/O Net domains.",
                    LoadAssistant,
                    new OptionalArgument(PartitionSiteEditorSerializer.parentUri, "I/O Net domain within which to display associated DSP routables."),
                    new SwitchValueArgument('i', uriCache, "Zero-based index of OCP soundcard I/O (trumped by domainName)."),
                    new SwitchArgument('s', PartitionSiteEditorSerializer.cancelAvailable, "Show source(s)"),
                    new SwitchArgument('d', PartitionSiteEditorSerializer.containerDisposed, "Show destination(s)"));
            }
        }

        private void LoadAssistant(UserArgumentValues args)
        {
            try
            {
                // The two switches act as filters. With neither present both lists are printed,
                // with only -s just sources, with only -d just destinations, and with both present
                // both lists.
                var hasSrc = args.ArgumentIsPresent(PartitionSiteEditorSerializer.cancelAvailable);
                var hasDest = args.ArgumentIsPresent(PartitionSiteEditorSerializer.containerDisposed);

                // A domain name takes priority. The index is read only when no domainName was
                // given, so supplying both ignores -i.
                if (args.GetValueForArgument(PartitionSiteEditorSerializer.parentUri, out string domainName))
                {
                    var address = ConnectDatabase.Resolve(new DomainName(domainName), 0);

                    // A fully masked address is taken as a failed resolution and ends the command
                    // before any listing.
                    if (address.IsFullyMasked)
                    {
                        Console.WriteLine("Error: could not resolve domain name \"" + domainName + "\"");

                        return;
                    }

                    // Example: -s alone gives hasSrc true and hasDest false, so this branch runs
                    // and the destination branch (false || false) does not.
                    if (hasSrc || !hasDest)
                    {
                        SelectProject(address);
                    }

                    if (hasDest || !hasSrc)
                    {
                        QuoteTreeNode(address);
                    }
                }
                else
                    if (args.GetInt32ValueForArgument(AddinSettingsEditorSerializer.uriCache, out int index))
                {
                    // Same filter rule as the domain branch, applied to the card input and card
                    // output at this index.
                    if (hasSrc || !hasDest)
                    {
                        QuoteResource(index);
                    }

                    if (hasDest || !hasSrc)
                    {
                        OrderAssistant(index);
                    }
                }
                else
                {
                    // Reached when neither a domain name nor a parseable integer index was
                    // supplied.
                    Console.WriteLine("Invalid arguments");
                }
            }
            catch (Exception e)
            {
                // Exceptions from resolution, lookup or printing are reduced to their message
                // here, so they do not propagate out of the command.
                Console.WriteLine("Encountered an error querying DSP I/O: " + e.Message);
            }
        }

        private void SelectProject(Address address)
        {
            // Callers pass only addresses already checked against IsFullyMasked, and the base
            // query asserts the same again.
            PriroraAssert.Assert(!address.IsFullyMasked);

            // Materialised once, so the empty check and the printing loop share a single run of
            // the deferred query.
            var sources = CloseBookmark(address).ToArray();

            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");

                return;
            }

            Console.WriteLine("Sources:");

            // Each item yielded by ReplaceBuilder is printed on its own line.
            foreach (var rx in StubDictionaryEditorSerializer.ReplaceBuilder<IDspSource>(sources))
            {
                Console.WriteLine(rx);
            }
        }

        private void QuoteTreeNode(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked);

            // Same pattern as SelectProject, but using the destination query and the destination
            // element type.
            var dests = OrderTreeNode(address).ToArray();

            if (dests.Length == 0)
            {
                Console.WriteLine("No destinations.");

                return;
            }

            Console.WriteLine("Destinations:");

            foreach (var rx in StubDictionaryEditorSerializer.ReplaceBuilder<IDspDest>(dests))
            {
                Console.WriteLine(rx);
            }
        }

        private void QuoteResource(int index)
        {
            // A null from Get means no card input exists for that index. It is reported as a
            // message rather than treated as an error.
            var cardInput = RoutableDspCardInput.Get(index);

            if (cardInput == null)
            {
                Console.WriteLine($"No DSP card input is associated with index {index}");

                return;
            }

            // Asks the source registry which registered domain, if any, owns this card input.
            var association = DspIoRegistry.Sources.GetDomain(cardInput);

            if (association is null)
            {
                Console.WriteLine($"DSP card input {cardInput} is not associated with any registered I/O domain");

                return;
            }

            // Prints the card input followed by the domain name, which is obtained by looking the
            // association's address back up in the domains manager.
            Console.WriteLine($"{cardInput} := \"{ConnectDatabase.Lookup(association.Address)}\"");
        }

        private void OrderAssistant(int index)
        {
            var cardOutput = RoutableDspCardOutput.Get(index);

            if (cardOutput == null)
            {
                Console.WriteLine($"No DSP card output is associated with index {index}");

                return;
            }

            // Mirror of QuoteResource, but consults the destination registry with a card output.
            var association = DspIoRegistry.Dests.GetDomain(cardOutput);

            if (association is null)
            {
                Console.WriteLine($"DSP card output {cardOutput} is not associated with any registered I/O domain");

                return;
            }

            Console.WriteLine($"{cardOutput} := \"{ConnectDatabase.Lookup(association.Address)}\"");
        }
    }
}
