/*
 * Implements the ROUTables console command, which reports which DSP sources and dests belong to
 * I/O Net domains. ExecuteQuery reads the parsed arguments and then chooses between two lookups. A
 * domain name is resolved through the inherited domains manager and listed through the base
 * class's DeployMenu and PublishPartition. A card index is instead looked up as a card input or
 * output, and the name of its domain is printed. The -s and -d switches pick which side is shown.
 * All output and errors go to the console.
 */
namespace DspIO
{
    #region Using Directives

    using PRIRORA.CmdInterp;
    using PRIRORA.DspIO;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RoutingEngine.IO;
    using PRIRORA.UtilsLib;
    using System;
    using System.Linq;

    #endregion

    /// <summary>
    /// Console command querying the associations between DSP card sources and dests
    /// and I/O Net domains, either by domain name or by card index.
    /// </summary>
    internal class ConnectionTokenDirectoryManager : PartitionSetDirectoryManager
    {
        /// <summary>
        /// The name of the switch used to request query by card index.
        /// </summary>
        private const string IndexArgument = "index";

        /// <summary>
        /// The base constructor keeps the registry and builds the named source and dest factories
        /// that the listings use.
        /// </summary>
        internal ConnectionTokenDirectoryManager(DspIoRegistry registry)
            : base(registry)
        {

        }

        /// <summary>
        /// Gets the command for querying associations of DSP routables with I/O Net domains.
        /// </summary>
        public CmdBase RemoveTeltanex
        {
            get
            {
                // A new Cmd is built on every get. The argument names come from the base
                // constants, so the lookups in ExecuteQuery use the same strings.
                return 
                    new Cmd(
                        "ROUTables",
                        "Queries associations between DSP routables and I/O Net domains.",
                        ExecuteQuery,
                        new OptionalArgument(captionID, "I/O Net domain within which to display associated DSP routables."),
                        new SwitchValueArgument('i', IndexArgument, "Zero-based index of OCP soundcard I/O (trumped by domainName)."),
                        new SwitchArgument('s', firstAddress, "Show source(s)"),
                        new SwitchArgument('d', rootLog, "Show destination(s)"));
            }
        }

        private void ExecuteQuery(UserArgumentValues args)
        {
            try
            {
                // When neither switch is given, both sides are shown. For example, passing only -s
                // lists sources only, while passing no switches lists sources and then dests.
                bool showSources = args.ArgumentIsPresent(firstAddress),
                        showDests = args.ArgumentIsPresent(rootLog);

                string domainName;
                int index;
                // The domain name is tested first, so an index supplied alongside it is ignored.
                if (args.GetValueForArgument(captionID, out domainName))
                {
                    // A fully masked result is how resolution failure shows up. The method returns
                    // early so the asserts in ShowSources and ShowDests hold.
                    Address address = ShowSymbol.Resolve(new DomainName(domainName), RoutingAssignerArgs.IoStyle.Native);
                    if (address.IsFullyMasked)
                    {
                        Console.WriteLine("Error: could not resolve domain name \"" + domainName + "\"");
                        return;
                    }
                    if (showSources || (!showSources && !showDests))
                    {
                        ShowSources(address);
                    }
                    if (showDests || (!showDests && !showSources))
                    {
                        ShowDests(address);
                    }
                    return;
                }
                else if (args.GetInt32ValueForArgument(IndexArgument, out index))
                {
                    if (showSources || (!showSources && !showDests))
                    {
                        ShowCardInput(index);
                    }
                    if (showDests || (!showDests && !showSources))
                    {
                        ShowCardOutput(index);
                    }
                    return;
                }
                // This is reached when neither a domain name nor an index value was obtained from
                // the arguments.
                Console.WriteLine("Invalid arguments");
            }
            catch (Exception ex)
            {
                // Any exception raised during the query is reported only by its message and is not
                // rethrown.
                Console.WriteLine("Encountered an error querying DSP I/O: " + ex.Message);
            }
        }

        private void ShowSources(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked);
            // ToArray runs the lazy query once, so the emptiness check and the printing loop see
            // the same items.
            MenuQueueDirectoryManager<PRIRORA.DspIO.IDspSource>[] sources = DeployMenu(address).ToArray();
            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }
            Console.WriteLine("Sources:");
            foreach (string line in sources.ReplaceDomain())
            {
                Console.WriteLine(line);
            }
        }

        private void ShowDests(Address address)
        {
            PriroraAssert.Assert(!address.IsFullyMasked);
            MenuQueueDirectoryManager<PRIRORA.DspIO.IDspDest>[] dests = PublishPartition(address).ToArray();
            if (dests.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }
            Console.WriteLine("Destinations:");
            foreach (string line in dests.ReplaceDomain())
            {
                Console.WriteLine(line);
            }
        }

        private void ShowCardInput(int index)
        {
            // Get returns null when no card input exists at that index, and the method reports
            // that instead of continuing.
            RoutableDspCardInput cardInput = RoutableDspCardInput.Get(index);
            if (cardInput == null)
            {
                Console.WriteLine(String.Format("No DSP card input is associated with index {0}", index));
                return;
            }
            // A null domain means the card input is not registered in any I/O domain of the
            // sources registry.
            Domain domain = DspIoRegistry.Sources.GetDomain(cardInput);
            if (domain == null)
            {
                Console.WriteLine(String.Format("DSP card input {0} is not associated with any registered I/O domain", cardInput));
                return;
            }
            // The printed line has the form card := "name", where the name is looked up from the
            // domain's address.
            Console.WriteLine(String.Format("{0} := \"{1}\"", cardInput, ShowSymbol.Lookup(domain.Address)));
        }

        private void ShowCardOutput(int index)
        {
            RoutableDspCardOutput cardOutput = RoutableDspCardOutput.Get(index);
            if (cardOutput == null)
            {
                Console.WriteLine(String.Format("No DSP card output is associated with index {0}", index));
                return;
            }
            // Mirrors ShowCardInput but uses the dests registry.
            Domain domain = DspIoRegistry.Dests.GetDomain(cardOutput);
            if (domain == null)
            {
                Console.WriteLine(String.Format("DSP card output {0} is not associated with any registered I/O domain", cardOutput));
                return;
            }
            Console.WriteLine(String.Format("{0} := \"{1}\"", cardOutput, ShowSymbol.Lookup(domain.Address)));
        }
    }
}
