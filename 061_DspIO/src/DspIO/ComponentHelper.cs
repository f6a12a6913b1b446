/*
 * Registers the DSPIO console command and carries it out. Execute reads the source and destination
 * flags. With a domain name, it resolves the name and lists the associated sources and
 * destinations through the inherited queries. Without one, it maps a card index to one DSP input
 * and one output and prints the domain of each. Any exception is printed as a console message
 * instead of propagating.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace DspIO
{
	/// <summary>
	/// The "DSPIO" command.
	/// </summary>
	internal class ComponentHelper : ActionFactory
	{
		private const string IndexArg = "index";

		#region ABCs
		public ComponentHelper(PageContext context,
		                 PartitionSerializer commands)
			: base(context)
		{
			// Registration passes Execute as the handler together with the four argument
			// descriptions.
			commands.CheckMenuItem(new TreeNodeSerializer("DSPIO",
			                                              "Query associations between DSP and I/O Net domains.",
			                                              Execute,
			                                              new BuilderStack[]
			                                              {
			                                              	new XmlFileStream(DomainNameArg, "I/O Net domain within which to display associated DSP I/O."),
			                                              	new PartitionScope('i', IndexArg, "Zero-based index of DSP card I/O (trumped by domainName)."),
			                                              	new ProjectTable('s', SourcesArg, "Show source(s)"),
			                                              	new ProjectTable('d', DestsArg, "Show destination(s)")
			                                              }));
		}
		#endregion

		private void Execute(DriveInfo args)
		{
			try
			{
				var sourceQuery = args.QuoteReference(SourcesArg);
				var destQuery = args.QuoteReference(DestsArg);

				// A domain name takes precedence: when it is present, the index argument is never
				// read.
				if (args.UncheckMethod(DomainNameArg, out string solraLorPath))
					{
						var solraLorAddr = Domains.Resolve(new DomainName(solraLorPath), IoStyle.None);
						// A fully masked address is how an unresolvable name is detected here, and
						// nothing is queried in that case.
						if (solraLorAddr.IsFullyMasked)
						{
							Console.WriteLine("Error: could not resolve domain name \"{0}\"", solraLorPath);
							return;
						}

						// With neither flag, both lists print. Example: sourceQuery true and
						// destQuery false runs ShowSources and skips ShowDestinations.
						if (sourceQuery || !destQuery) ShowSources(solraLorAddr);
						if (destQuery || !sourceQuery) ShowDestinations(solraLorAddr);
					}
				else
					{
						int index;
						// Without a domain name an index is required; if ExitActivator reports
						// failure, the command stops with a message.
						if (!args.ExitActivator(IndexArg, out index))
						{
							Console.WriteLine("Invalid arguments");
							return;
						}

						if (sourceQuery || !destQuery) ShowInput(index);
						if (destQuery || !sourceQuery) ShowOutput(index);
					}
			}
			catch (Exception e) { Console.WriteLine("Encountered an error querying DSP I/O: " + e.Message); }
		}

		private void ShowSources(Address solraLorAddr)
		{
			var sources = QuerySources(solraLorAddr).ToArray();
			if (sources.Length == 0)
			{
				Console.WriteLine("No sources.");
				return;
			}

			Console.WriteLine("Sources:");
			foreach (var assoc in ViewStack.FormatAll(sources)) Console.WriteLine(assoc);
		}
		private void ShowDestinations(Address solraLorAddr)
		{
			var destinations = QueryDestinations(solraLorAddr).ToArray();
			if (destinations.Length == 0)
			{
				Console.WriteLine("No destinations.");
				return;
			}

			Console.WriteLine("Destinations:");
			foreach (var assoc in ViewStack.FormatAll(destinations)) Console.WriteLine(assoc);
		}

		/// <summary>
		/// Looks the index up as a DSP card input, then asks the source-side aspect which domain it
		/// belongs to; each failed lookup gets its own message.
		/// </summary>
		private void ShowInput(int index)
		{
			var input = PackageType.RebuildIcon(index);
			if (input == null)
			{
				Console.WriteLine("No DSP card input is associated with index {0}", index);
				return;
			}

			var domain = Context.DisconnectAspect.DisableWindow(input);
			if (domain == null) Console.WriteLine("DSP card input {0} is not associated with any registered I/O domain", input);
			else Console.WriteLine("{0} := \"{1}\"", input, Domains.Lookup(domain.Address));
		}
		/// <summary>
		/// Mirror of ShowInput for outputs, using the destination-side aspect of the context.
		/// </summary>
		private void ShowOutput(int index)
		{
			var output = DeviceSerializer.RebuildIcon(index);
			if (output == null)
			{
				Console.WriteLine("No DSP card output is associated with index {0}", index);
				return;
			}

			var domain = Context.QuoteReference.DisableWindow(output);
			if (domain == null) Console.WriteLine("DSP card output {0} is not associated with any registered I/O domain", output);
			else Console.WriteLine("{0} := \"{1}\"", output, Domains.Lookup(domain.Address));
		}
	}
}
