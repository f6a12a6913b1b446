/*
 * Implements the ROUTables diagnostic command, which shows which I/O Net domains the DSP routables
 * are associated with. MEF creates the command through its importing constructor, and Cmd wires
 * OnCommand in as the interpreter callback. OnCommand takes one of two paths. With a domain name,
 * it resolves the name to an address and lists the sources and dests under it through the base
 * class's GetSources and GetDests. Without one, it looks up a single card input and output by
 * index and prints the registered domain of each.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Implements a command for querying the association of DSP <see cref="IO.IRoutable"/>s to I/O Net
    /// <see cref="SolraLor.Domains.Domain"/>s.
    /// </summary>
    [Export(typeof(Diagnostics.ICommand))]
    internal class ShowRoutablesCommand : DspIOCommandBase, Diagnostics.ICommand
    {
        /// <summary>
        /// Command line argument name of index.
        /// </summary>
        private const string IndexArg = "index";

        /// <summary>
        /// Private, so outside code cannot call it; MEF supplies the shared DspIORegistry through
        /// the importing constructor, and the base class builds the source and dest contexts from
        /// it.
        /// </summary>
        [ImportingConstructor]
        private ShowRoutablesCommand(DspIORegistry registry) : base(registry)
        {
        }

        #region Properties

        /// <summary>
        /// <see cref="CmdBase"/> object for the <see cref="ShowRoutablesCommand"/> tool.
        /// </summary>
        public CmdBase Cmd
        {
            // Each read builds a new Cmd object whose callback delegate is bound to this instance.
            get
            {
                const string name = "ROUTables";
                const string help = "Queries associations between DSP routables and I/O Net domains.";

                CmdArgsDelegate callback = OnCommand;

                // The help text says domainName trumps index, and OnCommand enforces this: when a
                // domain name is given, the index is never read.
                var args = new Argument[]
                {
                    new OptionalArgument(DspIOCommandBase.DomainNameArg, "I/O Net domain within which to display associated DSP routables."),
                    new SwitchValueArgument('i', IndexArg, "Zero-based index of OCP soundcard I/O (trumped by domainName)."),
                    new SwitchArgument('s', SourcesArg, "Show source(s)"),
                    new SwitchArgument('d', DestsArg, "Show destination(s)")
                };

                return new Cmd(name, help, callback, args);
            }
        }

        #endregion

        #region Methods

        private void OnCommand(UserArgumentValues values)
        {
            try
            {
                // The two switches only filter the output; their values are not read, only their
                // presence.
                bool showSources = values.ArgumentIsPresent(SourcesArg);
                bool showDests = values.ArgumentIsPresent(DestsArg);

                string domainName;
                if (values.GetValueForArgument(DspIOCommandBase.DomainNameArg, out domainName))
                {
                    Address searchRoot = Domains.Resolve(new DomainName(domainName));

                    // A fully masked address is how a failed resolve shows up here, so nothing is
                    // listed for it.
                    if (searchRoot.IsFullyMasked)
                    {
                        Console.WriteLine("Error: could not resolve domain name \"{0}\"", domainName);
                        return;
                    }

                    // Neither switch or both switches show both lists; -s alone shows only sources
                    // and -d alone shows only dests. The same rule is used again in the index
                    // branch.
                    if (showSources || !showDests)
                        ShowSources(searchRoot);

                    if (showDests || !showSources)
                        ShowDests(searchRoot);
                }
                else
                {
                    int index;
                    // Reached only without domainName; an absent index or one that does not parse
                    // as an Int32 gives the same "Invalid arguments" message.
                    if (!values.GetInt32ValueForArgument(IndexArg, out index))
                    {
                        Console.WriteLine("Invalid arguments");
                        return;
                    }

                    if (showSources || !showDests)
                        ShowCardInput(index);

                    if (showDests || !showSources)
                        ShowCardOutput(index);
                }
            }
            catch (Exception e)
            {
                // Any exception from resolving, querying or formatting ends with one printed
                // message, so errors do not escape the command callback.
                Console.WriteLine("Encountered an error querying DSP I/O: " + e.Message);
            }
        }

        #region View

        private void ShowSources(Address root)
        {
            // Materialising the query lets the emptiness check and the printing share one
            // evaluation of GetSources.
            var sources = GetSources(root).ToArray();
            if (sources.Length == 0)
            {
                Console.WriteLine("No sources.");
                return;
            }

            Console.WriteLine("Sources:");
            // The printed lines come from StreamInvoker.ClearCommand applied to the whole array,
            // not from each context on its own.
            foreach (var str in StreamInvoker.ClearCommand<IDspSource>(sources))
                Console.WriteLine(str);
        }

        private void ShowDests(Address root)
        {
            var dests = GetDests(root).ToArray();
            if (dests.Length == 0)
            {
                Console.WriteLine("No destinations.");
                return;
            }

            Console.WriteLine("Destinations:");
            foreach (var str in StreamInvoker.ClearCommand<IDspDest>(dests))
                Console.WriteLine(str);
        }

        private void ShowCardInput(int index)
        {
            // A null result means no card input exists at this index; this is reported rather than
            // passed on to the registry lookup.
            var routableCardInput = RoutableDspCardInput.Get(index);
            if (routableCardInput == null)
            {
                Console.WriteLine("No DSP card input is associated with index {0}", index);
                return;
            }

            SolraLor.Domains.Domain domain = Registry.Sources.GetDomain(routableCardInput);
            if (domain == null)
            {
                Console.WriteLine("DSP card input {0} is not associated with any registered I/O domain", routableCardInput);
                return;
            }

            // Prints the routable, then the full domain name that Domains.Lookup gives for the
            // registered domain's address.
            Console.WriteLine("{0} := \"{1}\"", routableCardInput, Domains.Lookup(domain.Address));
        }

        private void ShowCardOutput(int index)
        {
            var routableCardOutput = RoutableDspCardOutput.Get(index);
            if (routableCardOutput == null)
            {
                Console.WriteLine("No DSP card output is associated with index {0}", index);
                return;
            }

            // Card outputs are looked up in the dests side of the registry, mirroring the sources
            // lookup used for inputs.
            SolraLor.Domains.Domain domain = Registry.Dests.GetDomain(routableCardOutput);
            if (domain == null)
            {
                Console.WriteLine("DSP card output {0} is not associated with any registered I/O domain", routableCardOutput);
                return;
            }

            Console.WriteLine("{0} := \"{1}\"", routableCardOutput, Domains.Lookup(domain.Address));
        }

        #endregion

        #endregion
    }
}
