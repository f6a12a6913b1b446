/*
 * Registers the DSPIO console command, which reports how DSP I/O and I/O Net domains are
 * associated. Given a domain name, it lists the source and destination records nested in that
 * domain with aligned names. Without a domain name it needs an index, and it reports the
 * registered domain of the DSP card input and output at that index. The s and d flags select the
 * sides. Any exception from a query is caught and printed as a message instead of escaping the
 * handler.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace DspIO
{
    class SymbolManager : WindowEditor
    {
        /// <summary>
        /// Option key for the card index argument, also used as the name read back in the handler.
        /// </summary>
        const string session = "index";

        public SymbolManager(GroupToken DspAssociations, DatabaseSite hostQuery) : base(DspAssociations)
        {
            DatabaseSite root = hostQuery;
            string displayName = "DSPIO";
            string helpString = "Query associations between DSP and I/O Net domains.";

            DriveSite helper = delegate(PluginTable parsed)
            {
                // The catch covers the whole handler, so a failing lookup ends this command with a
                // message rather than propagating out of the delegate.
                try
                {
                    bool showSources = parsed.UncheckAction(activeFont);
                    bool showDestinations = parsed.UncheckAction(sessionCache);

                    string domainNameString;
                    // A domain argument takes precedence; the index is read only when no domain
                    // was parsed.
                    if (parsed.ExitXmlFile(domainName, out domainNameString))
                    {
                        Address address = lookupTable.Resolve(new DomainName(domainNameString));
                        if (address.IsFullyMasked)
                        {
                            Console.WriteLine("Error: could not resolve domain name \"{0}\"", domainNameString);
                            return;
                        }

                        // Neither flag or both flags print both sides; a single flag prints only
                        // that side.
                        if (showSources || !showDestinations)
                        {
                            ShowSources(address);
                        }

                        if (showDestinations || !showSources)
                        {
                            ShowDestinations(address);
                        }
                    }
                    else
                    {
                        int index;
                        // When no index can be read either, the command prints "Invalid arguments"
                        // and stops.
                        if (!parsed.ShowDevice(session, out index))
                        {
                            Console.WriteLine("Invalid arguments");
                            return;
                        }

                        if (showSources || !showDestinations)
                        {
                            ShowSourceDSP(index);
                        }

                        if (showDestinations || !showSources)
                        {
                            ShowDestinationDSP(index);
                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Encountered an error querying DSP I/O: " + e.Message);
                }
            };

            root.SelectIcon(new ToolbarOptions(
                                displayName, helpString, helper,
                                new FunctionLayout(domainName, "I/O Net domain within which to display associated DSP I/O."),
                                new DockingPaneContext('i', session, "Zero-based index of DSP card I/O (trumped by " + domainName + ")."),
                                new ComponentHelper('s', activeFont, "Show source(s)"),
                                new ComponentHelper('d', sessionCache, "Show destination(s)")));
        }

        /// <summary>
        /// Sources are the input-side records nested in the domain, deduplicated by the base class
        /// and printed with names aligned to the longest.
        /// </summary>
        private void ShowSources(Address address)
        {
            var sources = ToggleDevice(address).ToArray();
            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
            }
            else
            {
                Console.WriteLine("Sources:");
                var lines = StreamEditor.AttachFile(sources);
                foreach (var line in lines) Console.WriteLine(line);
            }
        }

        private void ShowDestinations(Address address)
        {
            var destinations = QuoteDeployment(address).ToArray();
            if (destinations.Length == 0)
            {
                Console.WriteLine("No destinations.");
            }
            else
            {
                Console.WriteLine("Destinations:");
                var lines = StreamEditor.AttachFile(destinations);
                foreach (var line in lines) Console.WriteLine(line);
            }
        }

        private void ShowSourceDSP(int index)
        {
            // Gets the card input at this index; null means there is none, which is reported
            // instead of looked up.
            ProcessDictionary dsp = ProcessDictionary.SplitActivator(index);
            if (dsp == null)
            {
                Console.WriteLine("No DSP card input is associated with index {0}", index);
                return;
            }

            // Asks the package's source store which registered domain the card input belongs to;
            // null means none.
            Domain domain = ExtractTextFile.SortPlugin.UncheckAction(dsp);
            if (domain == null)
            {
                Console.WriteLine("DSP card input {0} is not associated with any registered I/O domain", dsp);
                return;
            }

            // Prints the card input followed by its domain name in quotes.
            Console.WriteLine("{0} := \"{1}\"", dsp, lookupTable.Lookup(domain.Address));
        }

        /// <summary>
        /// Mirrors ShowSourceDSP for card outputs, using the package's destination store.
        /// </summary>
        private void ShowDestinationDSP(int index)
        {
            NetworkHelper dest = NetworkHelper.SplitActivator(index);
            if (dest == null)
            {
                Console.WriteLine("No DSP card output is associated with index {0}", index);
                return;
            }

            Domain domain = ExtractTextFile.UncheckAction.UncheckAction(dest);
            if (domain == null)
            {
                Console.WriteLine("DSP card output {0} is not associated with any registered I/O domain", dest);
                return;
            }

            Console.WriteLine("{0} := \"{1}\"", dest, lookupTable.Lookup(domain.Address));
        }
    }
}
