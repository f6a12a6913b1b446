/*
 * Implements the ROUTables console command, which reports which I/O Net domains DSP routables
 * belong to. Given a domain name, the handler resolves it to an address and prints the matching
 * sources and destinations, grouped by domain through the base query methods. Given only the -i
 * index, it looks up the DSP card input and output at that index and prints each one's registered
 * domain name. Any exception inside the handler is caught and printed, so a failed query never
 * leaves the command.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor; using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DspIO
{
    /// <summary>
    /// Queries routing information involving DSP I/O.
    /// </summary>
    [SuppressMessage("Microsoft.Portability", "CA1901")]
    internal class DeploymentQueueDatabaseEditor : ClientEventArgsDatabaseEditor
	{
		/// <summary>
		/// Name of the argument behind the -i switch.
		/// </summary>
		private const string addressAvailable  = "index";

		internal DeploymentQueueDatabaseEditor(DspIoRegistry registry) : base(registry) {}

		/// <summary>
		/// Each read builds a new Cmd object that is bound to this instance's handler.
		/// </summary>
		public CmdBase DisconnectToolbox
        {
			get
            {
				return new Cmd(
					"ROUTables",
					"Queries associations between DSP routables and I/O Net domains.",
					OnRoutablesCommand,
					new OptionalArgument(ClientEventArgsDatabaseEditor.domainName, "I/O Net domain within which to display associated DSP routables."),
					new SwitchValueArgument('i', addressAvailable, "Zero-based index of OCP soundcard I/O (trumped by domainName)."),
					new SwitchArgument('s', ClientEventArgsDatabaseEditor.sources, "Show source(s)"),
					new SwitchArgument('d', ClientEventArgsDatabaseEditor.dests, "Show destination(s)")
				);
			}
		}

		private void OnRoutablesCommand(UserArgumentValues args)
        {
			try
            {
				bool showSources = args.ArgumentIsPresent(ClientEventArgsDatabaseEditor.sources);
				bool showDests = args.ArgumentIsPresent(ClientEventArgsDatabaseEditor.dests);

                string name;
                int index;
				// The domain name takes precedence over -i, and when a name is given the index is
				// ignored.
				if (args.GetValueForArgument(ClientEventArgsDatabaseEditor.domainName, out name))
                {
					var address = TestEmulator.Resolve(new DomainName(name), RoutingAssignerArgs.IoStyle.None);
                    // A fully masked address is how an unresolved name shows up, and the base
                    // queries assert against such an address.
                    if (address.IsFullyMasked)
                    {
                        Console.WriteLine("Error: could not resolve domain name \"" + name + "\"");
                        return;
                    }

                    // The -s and -d switches choose what to show. With neither or both switches,
                    // both lists print, while -s alone gives sources only and -d alone gives
                    // destinations only.
                    if (showSources || !showDests)
                    {
                        ShowSources(address);
                    }

                    if (showDests || !showSources)
                    {
                        ShowDests(address);
                    }
                }
                else if (!args.GetInt32ValueForArgument(addressAvailable, out index))
                {
                    Console.WriteLine("Invalid arguments");
                    return;
                }
                else
                {
                    if (showSources || !showDests)
                    {
                        ShowInput(index);
                    }
                    if (showDests || !showSources)
                    {
                        ShowOutput(index);
                    }
                }
			}
            catch (Exception ex)
            {
				Console.WriteLine("Encountered an error querying DSP I/O: " + ex.Message);
			}
		}

		private void ShowSources(Address address)
        {
			PriroraAssert.Assert(!address.IsFullyMasked);

			// The query is materialised once so that the empty check and the grouping do not
			// enumerate it twice.
			var sources = ExtractBuilder(address).ToArray();
            if (sources.Length == 0)
            {
				Console.WriteLine("No sources.");
                return;
            }

			Console.WriteLine("Sources:");
            // Prints one line per domain name, with all the legs that share that name.
            foreach (var line in ActivityInvokerDatabaseEditor.ExtractControl(sources))
            {
				Console.WriteLine(line);
			}
		}

		private void ShowDests(Address address)
        {
			PriroraAssert.Assert(!address.IsFullyMasked);

			var dests = CloneQueue(address).ToArray();
            if (dests.Length == 0)
            {
				Console.WriteLine("No destinations.");
                return;
            }

			Console.WriteLine("Destinations:");
            foreach (var line in ActivityInvokerDatabaseEditor.ExtractControl(dests))
            {
				Console.WriteLine(line);
			}
		}

		private void ShowInput(int index)
        {
			var input = RoutableDspCardInput.Get(index);
            // A null result means no card input exists at that index.
            if (input == null)
            {
				Console.WriteLine(String.Format("No DSP card input is associated with index {0}", index));
                return;
            }

			// The card input can exist without being registered in any I/O domain, which is
			// reported separately.
			var domain = DspIoRegistry.Sources.GetDomain(input);
            if (domain == null)
            {
				Console.WriteLine(String.Format("DSP card input {0} is not associated with any registered I/O domain", input));
                return;
            }

			// Prints the input followed by its domain name in the form input := "name".
			Console.WriteLine(String.Format("{0} := \"{1}\"", input, TestEmulator.Lookup(domain.Address)));
		}

		private void ShowOutput(int index)
        {
			var output = RoutableDspCardOutput.Get(index);
            if (output == null)
            {
				Console.WriteLine(String.Format("No DSP card output is associated with index {0}", index));
                return;
            }

			var domain = DspIoRegistry.Dests.GetDomain(output);
            if (domain == null)
            {
				Console.WriteLine(String.Format("DSP card output {0} is not associated with any registered I/O domain", output));
                return;
            }
			Console.WriteLine(String.Format("{0} := \"{1}\"", output, TestEmulator.Lookup(domain.Address)));
		}
    }
}
