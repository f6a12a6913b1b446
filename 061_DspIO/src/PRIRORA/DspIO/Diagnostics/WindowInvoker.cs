/*
 * Handles the "ROUTables" console command, which prints the DSP routables tied to an I/O Net
 * domain. The callback takes one of two paths. A domain name is resolved to an address and the
 * matching routables are listed. Otherwise an index selects a DSP card input or output, and the
 * domain name of that one card is printed. Either path shows sources, destinations or both,
 * depending on the switches, and any exception is reported as a console message.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;

namespace PRIRORA.DspIO.Diagnostics
{
    /// <summary>
    /// Component to respond to a user command “routables” on a specified DSP card I/O domain.
    /// </summary>
    [Export(typeof(global::PRIRORA.DspIO.Diagnostics.ICommand))]
    internal class WindowInvoker : MenuItemEditor, global::PRIRORA.DspIO.Diagnostics.ICommand
    {
        #region Constants and Fields
        /// <summary>
        /// Used both to declare the -i switch and to read it back in the callback, so the two must
        /// stay the same.
        /// </summary>
        private const string IndexArgName = "index";
        #endregion

        #region Constructors and Destructors
        [ImportingConstructor]
        private WindowInvoker(DspIORegistry registry)
            : base(registry)
        {
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Get the command object encapsulating the delegate to initialize for and invoke when
        /// this component’s input arguments are submitted.
        /// </summary>
        public CmdBase Cmd
        {
            get
            {
                // A new Cmd object is built each time the property is read; the argument name
                // constants inherited from the base keep the declaration and the callback in step.
                return new Cmd("ROUTables", 
                    "Queries associations between DSP routables and I/O Net domains.",
                    CmdCallback, 
                    new OptionalArgument(DomainNameArgName, "I/O Net domain within which to display associated DSP routables."),
                    new SwitchValueArgument('i', IndexArgName, "Zero-based index of OCP soundcard I/O (trumped by domainName)."),
                    new SwitchArgument('s', ShowSourcesArgName, "Show source(s)"), 
                    new SwitchArgument('d', ShowDestinationsArgName, "Show destination(s)"));
            }
        }
        #endregion

        #region Private Methods
        private void CmdCallback(UserArgumentValues input)
        {
            try
            {
                bool showSource = input.ArgumentIsPresent(ShowSourcesArgName);
                bool showDest = input.ArgumentIsPresent(ShowDestinationsArgName);

                // A domain name wins over an index; when both are given, the index is never read.
                if (input.GetValueForArgument(DomainNameArgName, out string domainName))
                {
                    Address address = RemoveVector.Resolve(new DomainName(domainName), default(IoStyle));

                    // A fully masked result means the name matched no domain, so nothing is
                    // listed.
                    if (address.IsFullyMasked)
                    {
                        Console.WriteLine("Error: could not resolve domain name \"{0}\"", domainName);
                        return;
                    }

                    // No switches shows both sources and destinations; -s alone shows only
                    // sources; -d alone shows only destinations; -s with -d shows both.
                    if (showSource || !showDest)
                        ShowSources(address);

                    if (showDest || !showSource)
                        ShowDestinations(address);

                    // Stops here so the index path below is not taken as well.
                    return;
                }

                // Reached only without a domain name; a missing or non-integer index ends the
                // command here.
                if (!input.GetInt32ValueForArgument(IndexArgName, out int index))
                {
                    Console.WriteLine("Invalid arguments");
                    return;
                }

                if (showSource || !showDest)
                    ShowSourceAtIndex(index);

                if (showDest || !showSource)
                    ShowDestAtIndex(index);
            }
            catch (Exception ex)
            {
                // Only the message is printed, so a failure in one query ends the command without
                // a stack trace.
                Console.WriteLine("Encountered an error querying DSP I/O: " + ex.Message);
            }
        }

        private void ShowSources(Address address)
        {
            // Materialised once so the empty check and the printing see the same items.
            AspectList<IDspSource>[] sources = DisposeIcon(address).ToArray();

            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }

            Console.WriteLine("Sources:");

            foreach (string line in ControlStream.JoinDirectory<IDspSource>(sources))
                Console.WriteLine(line);
        }

        private void ShowDestinations(Address address)
        {
            AspectList<IDspDest>[] dests = UncheckFunction(address).ToArray();

            if (dests.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }

            Console.WriteLine("Destinations:");

            foreach (string line in ControlStream.JoinDirectory<IDspDest>(dests))
                Console.WriteLine(line);
        }

        private void ShowSourceAtIndex(int index)
        {
            // A null result means no card input exists at that index, which is reported before any
            // domain lookup.
            RoutableDspCardInput cardInput = RoutableDspCardInput.Get(index);

            if (cardInput == null)
            {
                Console.WriteLine("No DSP card input is associated with index {0}", index);
                return;
            }

            // A card input can exist without a registered domain; that case is reported separately
            // from a bad index.
            Domain domain = ResolveDomain.Sources.GetDomain(cardInput);

            if (domain is null)
            {
                Console.WriteLine("DSP card input {0} is not associated with any registered I/O domain", cardInput);
                return;
            }

            // Prints the card input, then its domain name in quotes, e.g. card := "name".
            Console.WriteLine("{0} := \"{1}\"", cardInput, RemoveVector.Lookup(domain.Address));
        }

        /// <summary>
        /// Mirrors ShowSourceAtIndex, using card outputs and the destination domains.
        /// </summary>
        private void ShowDestAtIndex(int index)
        {
            RoutableDspCardOutput cardOutput = RoutableDspCardOutput.Get(index);

            if (cardOutput == null)
            {
                Console.WriteLine("No DSP card output is associated with index {0}", index);
                return;
            }

            Domain domain = ResolveDomain.Dests.GetDomain(cardOutput);

            if (domain is null)
            {
                Console.WriteLine("DSP card output {0} is not associated with any registered I/O domain", cardOutput);
                return;
            }

            Console.WriteLine("{0} := \"{1}\"", cardOutput, RemoveVector.Lookup(domain.Address));
        }
        #endregion
    }
}
