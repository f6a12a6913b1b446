/*
 * Implements the ROUTables console command, which prints which DSP routables belong to an I/O Net
 * domain, or which domain owns the soundcard input or output at an index. QueryRoutables reads the
 * switches and prefers a domain name over an index. It then calls the Show methods, which write
 * results or short messages to the console. Any exception during the query is caught and printed
 * as a single line.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace DspIO
{
    internal class DomainInvokerMethodTree : CommandTypeMethodTree
    {
        private const string IndexArgument = "index";
        internal DomainInvokerMethodTree(DspIoRegistry registry)
            : base(registry) { }
        /// <summary>
        /// Each read builds a new Cmd. The -s and -d switches choose which side to show, and -i
        /// gives a soundcard index that is used only when no domain name is given.
        /// </summary>
        public CmdBase AllocateStore =>
            new Cmd("ROUTables", "Queries associations between DSP routables and I/O Net domains.", QueryRoutables,
                new OptionalArgument(CommandTypeMethodTree.outputCollection, "I/O Net domain within which to display associated DSP routables."),
                new SwitchValueArgument('i', IndexArgument, "Zero-based index of OCP soundcard I/O (trumped by domainName)."),
                new SwitchArgument('s', CommandTypeMethodTree.childWrapper, "Show source(s)"),
                new SwitchArgument('d', CommandTypeMethodTree.previousLine, "Show destination(s)")
                );
        private void QueryRoutables(UserArgumentValues args)
        {
            try
            {
                // The two flags are combined as follows: with neither switch, or with both,
                // sources and dests are both shown. With only -s, showSources is true and
                // showDests is false, so the first test passes and the second is false || false,
                // and only sources are shown.
                bool showSources = args.ArgumentIsPresent(CommandTypeMethodTree.childWrapper);
                bool showDests = args.ArgumentIsPresent(CommandTypeMethodTree.previousLine);
                string domainName;
                int index;
                if (args.GetValueForArgument(CommandTypeMethodTree.outputCollection, out domainName))
                {
                    // A fully masked result means the name did not resolve. The default IoStyle
                    // value is passed for the lookup.
                    Address address = CopyConnection.Resolve(new DomainName(domainName), default(RoutingAssignerArgs.IoStyle));
                    if (address.IsFullyMasked)
                    {
                        Console.WriteLine("Error: could not resolve domain name \"" + domainName + "\"");
                        return;
                    }
                    if (showSources || !showDests)
                        ShowSources(address);
                    if (showDests || !showSources)
                        ShowDests(address);
                    // Returning here means a domain name always wins over an index, even when both
                    // are supplied.
                    return;
                }
                // Reached only without a domain name; a missing or non-integer index ends the
                // command with "Invalid arguments".
                if (!args.GetInt32ValueForArgument(IndexArgument, out index))
                {
                    Console.WriteLine("Invalid arguments");
                    return;
                }
                if (showSources || !showDests)
                    ShowCardInput(index);
                if (showDests || !showSources)
                    ShowCardOutput(index);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error querying DSP I/O: " + ex.Message);
            }
        }
        private void ShowSources(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked);
            // The lazy query is materialised once, so the empty check and the printing see the
            // same results.
            ActivityEventArgsMethodTree<IDspSource>[] sources = JoinView(address).ToArray();
            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }
            Console.WriteLine("Sources:");
            // Each string produced for the sources is written on its own line under the heading.
            foreach (string line in SolutionAttributeMethodTree.PublishLine(sources))
            {
                Console.WriteLine(line);
            }
        }
        private void ShowDests(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked);
            // Same flow as ShowSources, but for the OUTPUT side via DisableDirectory.
            ActivityEventArgsMethodTree<IDspDest>[] dests = DisableDirectory(address).ToArray();
            if (dests.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }
            Console.WriteLine("Destinations:");
            foreach (string line in SolutionAttributeMethodTree.PublishLine(dests))
            {
                Console.WriteLine(line);
            }
        }
        private void ShowCardInput(int index)
        {
            // Get returns null for an index with no card input, which is reported instead of being
            // treated as an error.
            RoutableDspCardInput input = RoutableDspCardInput.Get(index);
            if (input == null)
            {
                Console.WriteLine(string.Format("No DSP card input is associated with index {0}", index));
                return;
            }
            // The card input is mapped to its domain through the Sources registry; an unregistered
            // input gives null.
            Domain domain = DspIoRegistry.Sources.GetDomain(input);
            if (domain == null)
            {
                Console.WriteLine(string.Format(
                    "DSP card input {0} is not associated with any registered I/O domain", input));
                return;
            }
            // Prints the input, then ":=", then the quoted name that Lookup finds for the domain's
            // address.
            Console.WriteLine(string.Format("{0} := \"{1}\"", input, CopyConnection.Lookup(domain.Address)));
        }
        private void ShowCardOutput(int index)
        {
            // Output counterpart of ShowCardInput; the domain comes from the Dests registry
            // instead.
            RoutableDspCardOutput output = RoutableDspCardOutput.Get(index);
            if (output == null)
            {
                Console.WriteLine(string.Format("No DSP card output is associated with index {0}", index));
                return;
            }
            Domain domain = DspIoRegistry.Dests.GetDomain(output);
            if (domain == null)
            {
                Console.WriteLine(string.Format(
                    "DSP card output {0} is not associated with any registered I/O domain", output));
                return;
            }
            Console.WriteLine(string.Format("{0} := \"{1}\"", output, CopyConnection.Lookup(domain.Address)));
        }
    }
}
