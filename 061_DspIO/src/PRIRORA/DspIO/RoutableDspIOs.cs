/*
 * Console command that shows which I/O Net domains DSP routables are tied to. OnQuery reads the
 * arguments. A domain name is resolved, and its nested component domains are printed as source and
 * dest tables through the inherited GetNamedSources and GetNamedDests. Without a name, the integer
 * index switch selects a card input and output, and each is printed with its registered domain
 * name. Exceptions are caught and reported on the console.
 */
using System;
using System.Linq;

using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PRIRORA.DspIO
{
	internal class RoutableDspIOs : DspRoutableQueries
	{
		private const string SwitchChannel = "index";

		internal RoutableDspIOs(DspIoRegistry registry)
			: base(registry)
		{
		}

		public CmdBase CommandInterface
		{
			get
			{
				return new Cmd(
					"Routables",
					"Queries associations between DSP routables and I/O Net domains.",
					OnQuery,
					new OptionalArgument(
						DspRoutableQueries.domainName, "I/O Net domain within which to display associated DSP routables."),
					new SwitchValueArgument(
						'i', 
						SwitchChannel,
						"Zero-based index of OCP soundcard I/O (trumped by domainName)."),
					new SwitchArgument(
						's', 
						DspRoutableQueries.sources, 
						"Show source(s)"), 
					new SwitchArgument(
						'd', 
						DspRoutableQueries.dests, 
						"Show destination(s)"));
			}
		}

		private void OnQuery(UserArgumentValues args)
		{
			try
			{
				var showSources = args.ArgumentIsPresent(DspRoutableQueries.sources);
				var showDests = args.ArgumentIsPresent(DspRoutableQueries.dests);

				string name;
				// A domain name takes precedence; the index switch is only read when no name is
				// supplied.
				if (args.GetValueForArgument(DspRoutableQueries.domainName, out name))
				{
					var address = DomainsManager.Resolve(new DomainName(name), IoStyle.Any);
					// A fully masked address means the name did not resolve, and the Print methods
					// assert that such an address never reaches them.
					if (address.IsFullyMasked)
					{
						Console.WriteLine("Error: could not resolve domain name \"" + name + "\"");
						return;
					}

					// The s and d switches pick sides. With neither or both present, both are
					// printed; with only s, just sources are printed.
					if (showSources || !showDests)
						PrintSources(address);
					
					if (showDests || !showSources)
						PrintDests(address);
				}
				else
				{
					int index;
					// When GetInt32ValueForArgument returns false, for example with neither a
					// domain name nor an index given, only this message is printed.
					if (!args.GetInt32ValueForArgument(SwitchChannel, out index))
					{
						Console.WriteLine("Invalid arguments");
						return;
					}

					if (showSources || !showDests)
						PrintCardInput(index);
					
					if (showDests || !showSources)
						PrintCardOutput(index);
				}
			}
			catch (Exception e)
			{
				// Any exception from resolving, looking up or printing ends the query with its
				// message instead of propagating to the caller.
				Console.WriteLine("Encountered an error querying DSP I/O: " + e.Message);
			}
		}

		private void PrintSources(SolraLor.Address address)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(!address.IsFullyMasked);

			// ToArray evaluates the lazy query once, so the emptiness check and the table
			// formatting see the same results.
			var names = GetNamedSources(address).ToArray();
			if (names.Length == 0)
			{
				Console.WriteLine("No sources.");
				return;
			}

			Console.WriteLine("Sources:");
			foreach (string name in Diagnostics.Formatting.FormatEntireTable(names))
				Console.WriteLine(name);
		}

		private void PrintDests(SolraLor.Address address)
		{
			UtilsLib
				.PriroraAssert.Assert(!address.IsFullyMasked);
			
			var names = GetNamedDests(address).ToArray();
			if (names.Length == 0)
				Console.WriteLine("No destinations.");
			else
			{
				Console.WriteLine("Destinations:");
				foreach (string name in Diagnostics.Formatting.FormatEntireTable(names))
					Console.WriteLine(name);
			}
		}

		private void PrintCardInput(int index)
		{
			var input = RoutableDspCardInput.Get(index);
			if (input == null)
			{
				Console.WriteLine(string.Format("No DSP card input is associated with index {0}", index));
				return;
			}

			// An index can match a card input that has no registered domain, and that case is
			// reported separately from an unknown index.
			var domain = DspIoRegistry.Sources.GetDomain(input);
			if (domain == null)
			{
				Console.WriteLine(string.Format("DSP card input {0} is not associated with any registered I/O domain", input));
				return;
			}

			// Prints the input and its domain name in the form input := "name".
			Console.WriteLine(string.Format("{0} := \"{1}\"", input, DomainsManager.Lookup(domain.Address)));
		}

		private void PrintCardOutput(int index)
		{
			var output = RoutableDspCardOutput.Get(index);
			if (output == null)
			{
				Console.WriteLine(string.Format("No DSP card output is associated with index {0}", index));
				return;
			}

			var domain = DspIoRegistry.Dests.GetDomain(output);
			if (domain == null)
			{
				Console.WriteLine(string.Format("DSP card output {0} is not associated with any registered I/O domain", output));
				return;
			}

			Console.WriteLine(string.Format("{0} := \"{1}\"", output, DomainsManager.Lookup(domain.Address)));
		}
	}
}
