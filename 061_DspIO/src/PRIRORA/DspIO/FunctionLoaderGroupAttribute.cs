/*
 * Implements the ROUTables command, which relates DSP routables to I/O Net domains. QueryRoutables
 * has two modes. Given a domain name, it resolves the address and lists the sources and/or dests
 * under it through the base class lookups. Otherwise it needs an integer index and prints the
 * domain name registered for the OCP card input and/or output at that index. When neither -s nor
 * -d is given, both sides are shown, and every outcome, including errors, is written to the
 * console.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

using Console = System.Console;

namespace PRIRORA.DspIO
{
	/// Handles queries relating to DSP routing paths and their conceptual
	/// relevance to I/O Net domains and other types.
	internal class FunctionLoaderGroupAttribute : ConditionDictionaryGroupAttribute
	{
		private const string IndexArgument = "index";

		/// Initializes this for the specified DSP I/O registry.
		internal FunctionLoaderGroupAttribute(DspIoRegistry registry)
			: base(registry) { }

		/// Composes the command in its completed, post-construction state.
		public CmdBase OrderDialog => new Cmd("ROUTables", "Queries associations between DSP routables and I/O Net domains.",
			QueryRoutables,
			new OptionalArgument(handlerCount, "I/O Net domain within which to display associated DSP routables."),
			new SwitchValueArgument('i', IndexArgument, "Zero-based index of OCP soundcard I/O (trumped by domainName)."),
			new SwitchArgument('s', generatorList, "Show source(s)"),
			new SwitchArgument('d', propStoreLength, "Show destination(s)"));

		private void QueryRoutables(UserArgumentValues args)
		{
			// Any exception from resolution or lookup is caught here and printed with its message
			// instead of being passed on to the caller.
			try
			{
				bool showSources = args.ArgumentIsPresent(generatorList),
					showDests = args.ArgumentIsPresent(propStoreLength);
				string name;
				// A domain name takes precedence, so when it is present the index argument is
				// ignored.
				if (args.GetValueForArgument(handlerCount, out name))
				{
					if (!showSources && !showDests) { showSources = showDests = true; }
					var address = ShowActivator.Resolve(new DomainName(name), RoutingAssignerArgs.IoStyle.Any);
					// A fully masked address marks a failed resolution. It must be caught here
					// because ShowSources and ShowDests assert against it.
					if (address.IsFullyMasked)
					{
						Console.WriteLine($@"Error: could not resolve domain name ""{name}""");
						return;
					}
					if (showSources) ShowSources(address);
					if (showDests) ShowDests(address);
					return;
				}
				int position;
				// This is reached only without a domain name, and the command ends when the index
				// cannot be obtained as an integer.
				if (!args.GetInt32ValueForArgument(IndexArgument, out position))
				{
					Console.WriteLine(@"Invalid arguments"); 
					return;
				}
				if (!showSources && !showDests) { showSources = showDests = true; }
				if (showSources) ShowInput(position);
				if (showDests) ShowOutput(position);
			}
			catch (Exception ex)
			{
				Console.WriteLine($@"Encountered an error querying DSP I/O: {ex.Message}");
			}
		}

		private void ShowSources(Address address)
		{
			PriroraAssert.Assert(!address.IsFullyMasked);
			var sources = ResolvePartition(address).ToArray();
			if (sources.Length == 0) { Console.WriteLine(@"No sources."); return; }
			Console.WriteLine(@"Sources:");
			foreach (var line in ResourceTreeGroupAttribute.ClearServer(sources)) { Console.WriteLine(line); }
		}

		private void ShowDests(Address address)
		{
			PriroraAssert.Assert(!address.IsFullyMasked);
			var dests = ShowAssembly(address).ToArray();
			if (dests.Length == 0) { Console.WriteLine(@"No destinations."); return; }
			Console.WriteLine(@"Destinations:");
			foreach (var line in ResourceTreeGroupAttribute.ClearServer(dests)) { Console.WriteLine(line); }
		}

		private void ShowInput(int index)
		{
			var input = RoutableDspCardInput.Get(index);
			if (input == null)
			{
				Console.WriteLine($@"No DSP card input is associated with index {index}");
				return;
			}
			var domain = DspIoRegistry.Sources.GetDomain(input);
			if (domain == null)
			{
				Console.WriteLine(
					$@"DSP card input {input} is not associated with any registered I/O domain");
				return;
			}
			// Prints a line such as input := "name", where the name is what the domains manager
			// gives the registered domain's address.
			Console.WriteLine($@"{input} := ""{ShowActivator.Lookup(domain.Address)}""");
		}

		private void ShowOutput(int index)
		{
			var output = RoutableDspCardOutput.Get(index);
			if (output == null)
			{
				Console.WriteLine($@"No DSP card output is associated with index {index}");
				return;
			}
			// Follows the same flow as ShowInput, but through the dests registry and the card
			// outputs.
			var domain = DspIoRegistry.Dests.GetDomain(output);
			if (domain == null)
			{
				Console.WriteLine($@"DSP card output {output} is not associated with any registered I/O domain");
				return;
			}
			Console.WriteLine($@"{output} := ""{ShowActivator.Lookup(domain.Address)}""");
		}
	}
}
