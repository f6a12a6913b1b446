/*
 * Implements the Routables console command, which reports which DSP sources and destinations are
 * tied to I/O Net domains. Execute reads the switches and then takes one of two paths. It can
 * resolve a domain name and list the named sources and destinations nested under it, using the
 * lookups inherited from DspIoQueryCommand. Otherwise it takes a card index and shows the domain
 * of that card's input and output. Results and errors go to the console, and an exception thrown
 * while running is printed as a message rather than passed on.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;

namespace DspIO
{
    /// <summary>
    /// Command to be installed in CmdInterp handler for querying associations between DSP routables
    /// and I/O Net domains.
    /// </summary>
    internal class RoutablesCommand : DspIoQueryCommand
    {
        private const string
            IndexArgument = "index";

        internal RoutablesCommand(DspIoRegistry dspIoRegistry)
            : base(dspIoRegistry) {}

        /// <summary>
        /// A new Cmd is built on each read; the domain name is optional so that the index form can
        /// be used instead.
        /// </summary>
        public CmdBase Command
        {
            get { return new Cmd("Routables", "Queries associations between DSP routables and I/O Net domains.", Execute,
                new OptionalArgument(DomainNameArgument, "I/O Net domain within which to display associated DSP routables."),
                new SwitchValueArgument('i', IndexArgument, "Zero-based index of OCP soundcard I/O (trumped by domainName)."),
                new SwitchArgument('s', SourcesArgument, "Show source(s)"),
                new SwitchArgument('d', DestsArgument, "Show destination(s)")); }
        }

        private void Execute(UserArgumentValues keywordHandler)
        {
            // Any exception below is caught and printed, so a failed query ends with a message
            // instead of propagating.
            try
            {
                bool showSources = keywordHandler.ArgumentIsPresent(SourcesArgument);
                bool showDestinations = keywordHandler.ArgumentIsPresent(DestsArgument);

                string domainName;
                int indexer;
                // The domain name is tried first, so when both a name and an index are given the
                // index is ignored.
                if (keywordHandler.GetValueForArgument(DspIoQueryCommand.DomainNameArgument, out domainName))
                {
                    Address address = DomainsManager.Resolve(new DomainName(domainName), RoutingAssignerArgs.IoStyle.EITHER);
                    // A fully masked address means the name did not resolve, and nothing further
                    // is printed.
                    if (address.IsFullyMasked)
                    {
                        Console.WriteLine("Error: could not resolve domain name \"" + domainName + "\"");
                        return;
                    }

                    // With neither switch both lists are shown. -s alone shows only sources, -d
                    // alone shows only destinations, and -s -d shows both.
                    if (showSources || !showDestinations)
                    {
                        ShowSources(address);
                    }
                    if (showDestinations || !showSources)
                    {
                        ShowDests(address);
                    }
                }
                else if (keywordHandler.GetInt32ValueForArgument(RoutablesCommand.IndexArgument, out indexer))
                {
                    if (showSources || !showDestinations)
                    {
                        ShowCardInput(indexer);
                    }
                    if (showDestinations || !showSources)
                    {
                        ShowCardOutput(indexer);
                    }
                }
                else
                {
                    Console.WriteLine("Invalid arguments");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error querying DSP I/O: " + e.Message);
            }
        }

        private void ShowSources(Address address)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(!address.IsFullyMasked);

            // The lazy query is materialised once so that it can be counted and then passed on
            // without running the domain lookups again.
            var sources = GetSources(address).ToArray();
            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }

            Console.WriteLine("Sources:");
            // Each string that AddCommand yields for the named sources is printed as its own line.
            foreach (var line in ActionLoaderDriveConverter.AddCommand<IDspSource>(sources))
            {
                Console.WriteLine(line);
            }
        }

        private void ShowDests(Address address)
        {
            PRIRORA.UtilsLib.PriroraAssert.Assert(!address.IsFullyMasked);

            var destinations = GetDests(address).ToArray();
            if (destinations.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }

            Console.WriteLine("Destinations:");
            foreach (var line in ActionLoaderDriveConverter.AddCommand<IDspDest>(destinations))
            {
                Console.WriteLine(line);
            }
        }

        private void ShowCardInput(int index)
        {
            // Two lookups can fail in turn: there may be no card input at the index, or the source
            // registry may have no domain for the input. Each failure stops with its own message.
            RoutableDspCardInput input = RoutableDspCardInput.Get(index);
            if (input == null)
            {
                Console.WriteLine(string.Format("No DSP card input is associated with index {0}", index));
                return;
            }

            Domain domain = DspIoRegistry.Sources.GetDomain(input);
            if (domain == null)
            {
                Console.WriteLine(string.Format("DSP card input {0} is not associated with any registered I/O domain", input));
                return;
            }
            else
            {
                // Prints the input, then the name found for its domain's address, in quotes.
                Console.WriteLine(string.Format("{0} := \"{1}\"", input, DomainsManager.Lookup(domain.Address)));
            }
        }

        private void ShowCardOutput(int index)
        {
            // Mirrors ShowCardInput for card outputs, using the destination registry.
            RoutableDspCardOutput output = RoutableDspCardOutput.Get(index);
            if (output == null)
            {
                Console.WriteLine(string.Format("No DSP card output is associated with index {0}", index));
                return;
            }

            Domain domain = DspIoRegistry.Dests.GetDomain(output);
            if (domain == null)
            {
                Console.WriteLine(string.Format("DSP card output {0} is not associated with any registered I/O domain", output));
                return;
            }
            else
            {
                Console.WriteLine(string.Format("{0} := \"{1}\"", output, DomainsManager.Lookup(domain.Address)));
            }
        }
    }
}
