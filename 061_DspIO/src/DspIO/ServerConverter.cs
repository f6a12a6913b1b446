/*
 * Exposes a ROUTables console command that reports which DSP sources and dests are associated with
 * I/O Net domains. A query can name a domain or give a DSP card index. A domain name is resolved
 * to an address, and the inherited PrintCommand and RegisterAddin list the routables under it. An
 * index is looked up directly on the card input and output types, and the result is mapped back to
 * a domain name. Argument names and shared lookups come from the ToolbarContext base class.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.DspIO;
using PRIRORA.DspIO.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace DspIO
{
    [Export(typeof(ICommand))]
    internal class ServerConverter : ToolbarContext, ICommand
    {
        private const string indexArgument = "index";

        [ImportingConstructor]
        private ServerConverter(DspIORegistry registry) :
            base(registry)
        {
        }

        public CmdBase Cmd
        {
            get
            {
                // The s and d switches select what is listed. Giving neither switch lists both
                // sources and destinations.
                return new Cmd("ROUTables", "Queries associations between DSP routables and I/O Net domains.", QueryRoutables,
                    new OptionalArgument(activeManager, "I/O Net domain within which to display associated DSP routables."),
                    new SwitchValueArgument('i', indexArgument, "Zero-based index of OCP soundcard I/O (trumped by domainName)."),
                    new SwitchArgument('s', wrapperSet, "Show source(s)"),
                    new SwitchArgument('d', outputDisposed, "Show destination(s)")
                );
            }
        }

        /// <summary>
        /// The domain name takes precedence. The index is read only when no domain name was given.
        /// Any exception is caught and its message printed, so a failed query never escapes the
        /// command.
        /// </summary>
        private void QueryRoutables(UserArgumentValues args)
        {
            try
            {
                bool sourceFlag = args.ArgumentIsPresent(wrapperSet);
                bool destFlag = args.ArgumentIsPresent(outputDisposed);
                string argIndication;
                int argint;
                if (args.GetValueForArgument(ToolbarContext.activeManager, out argIndication)) {
                    Address address = AddDeployment.Resolve(new DomainName(argIndication), PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Determine);
                    // A fully masked address means the name did not resolve, so the query stops
                    // before any listing is printed.
                    if (address.IsFullyMasked)
                    {
                        Console.WriteLine("Error: could not resolve domain name \"{0}\"", argIndication);
                        return;
                    }
                    // Example: with only -s, sourceFlag is true and destFlag is false, so sources
                    // are listed and destinations are not. With neither switch, both flags are
                    // false and both lists are printed.
                    if (sourceFlag || !destFlag) QueryCardInput(address);
                    if (destFlag || !sourceFlag) QueryCardOutput(address);
                }
                else if (args.GetInt32ValueForArgument(indexArgument, out argint))
                {
                    if (sourceFlag || !destFlag) QueryCardInputByIndex(argint);
                    if (destFlag || !sourceFlag) QueryCardOutputByIndex(argint);
                }
                else
                {
                    // Reached when there is no domain name and the index argument is absent or not
                    // read as an Int32.
                    Console.WriteLine("Invalid arguments");
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error querying DSP I/O: " + e.Message);
            }
        }

        private void QueryCardInput(Address address)
        {
            // The query is collected into an array so that the empty check and the printing loop
            // use one evaluation of the domain walk.
            XmlFileEventArgs<IDspSource>[] definitions = PrintCommand(address).ToArray();
            if (definitions.Length == 0)
            {
                Console.WriteLine("No sources.");
            }
            else
            {
                Console.WriteLine("Sources:");
                // Prints each formatted line, one per console line, after the heading.
                foreach (string message in BuilderHelper.DisconnectNetwork(definitions)) Console.WriteLine(message);
            }
        }

        private void QueryCardOutput(Address address)
        {
            XmlFileEventArgs<IDspDest>[] definitions = RegisterAddin(address).ToArray();
            if (definitions.Length == 0)
            {
                Console.WriteLine("No destinations.");
            }
            else
            {
                Console.WriteLine("Destinations:");
                foreach (string message in BuilderHelper.DisconnectNetwork(definitions)) Console.WriteLine(message);
            }
        }

        private void QueryCardInputByIndex(int index)
        {
            // A null result means no card input exists at that index. Otherwise the source's
            // domain is looked up in the registry, and its address is turned back into a name for
            // display.
            RoutableDspCardInput source = RoutableDspCardInput.Get(index);
            if (source == null)
            {
                Console.WriteLine("No DSP card input is associated with index {0}", index);
            }
            else if (FindDrive.Sources.GetDomain(source) is Domain d)
            {
                Console.WriteLine("{0} := \"{1}\"", source, AddDeployment.Lookup(d.Address));
            }
            else
            {
                Console.WriteLine("DSP card input {0} is not associated with any registered I/O domain", source);
            }
        }

        private void QueryCardOutputByIndex(int index)
        {
            // Works like the input lookup but uses the registry's dests, so an output with no
            // registered domain gets its own message.
            RoutableDspCardOutput dest = RoutableDspCardOutput.Get(index);
            if (dest == null)
            {
                Console.WriteLine("No DSP card output is associated with index {0}", index);
            }
            else if (FindDrive.Dests.GetDomain(dest) is Domain d)
            {
                Console.WriteLine("{0} := \"{1}\"", dest, AddDeployment.Lookup(d.Address));
            }
            else
            {
                Console.WriteLine("DSP card output {0} is not associated with any registered I/O domain", dest);
            }
        }
    }
}
