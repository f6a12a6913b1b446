/*
 * Console commands for the routing network that report what is attached to terminals and hosts.
 * DatabaseTreeRegistryTree collects every connection endpoint, narrows the set by optional
 * domain-name, terminal-number and slot options, then gathers source and destination assignments
 * for the chosen terminals and passes each non-empty group to its loader.
 * VectorFactoryRegistryTree exposes a command scope whose handler prints signal streamers: the
 * installed set, one named host, or every known host. Both classes read option values from an
 * IconDesigner argument object that is handed to each handler.
 */
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
	public abstract class DatabaseTreeRegistryTree<T0, T1>
		where T0 : ImageTypeRegistryTree
		where T1 : ImageTypeRegistryTree
	{
		/// <summary>
		/// Option keys, by their string values, looked up in the command arguments to filter by
		/// domain name, terminal number and terminal slot.
		/// </summary>
		public const string urlList						= "domainName";
		public const string cancelInitialized				= "terminalNumber";
		public const string parentVersion				= "terminalSlot";

		private readonly NetManager netManager;
		private readonly ConnectionSetRegistryTree<T0> sourceSet;
		private readonly ConnectionSetRegistryTree<T1> destSet;

		private readonly RegistryLoaderRegistryTree<T0> sourceLoader;
		private readonly RegistryLoaderRegistryTree<T1> destLoader;

		protected DatabaseTreeRegistryTree(NetManager manager,
			ConnectionSetRegistryTree<T0> sources, ConnectionSetRegistryTree<T1> destinations)
		{
			netManager = manager;
			sourceSet = sources;
			destSet = destinations;

			// Each instance builds its own pair of loaders, and both use the same net manager.
			sourceLoader = new RegistryLoaderRegistryTree<T0>(netManager);
			destLoader = new RegistryLoaderRegistryTree<T1>(netManager);
		}

		protected void DisconnectDialog(IconDesigner arguments)
		{
			// A null result means FindTerminals has already printed a resolution error, but this
			// method still prints "No terminals." afterwards, the same as for an empty result.
			Terminal[] terminals = FindTerminals(arguments);
			if(terminals == null || terminals.Length == 0)
			{
				Console.WriteLine("No terminals.");
				return;
			}

			// FindTerminals has already removed duplicate terminals, so each terminal's
			// assignments are gathered only once.
			var sources = terminals.SelectMany(GetSourceAssignments).ToArray();
			var destinations = terminals.SelectMany(GetDestAssignments).ToArray();

			uint slot;
			// The slot filter runs on the collected assignments, comparing the slot to each key's
			// CloseNodeAndTestStream. When the option is absent, every assignment is kept.
			if(arguments.SortForm(parentVersion, out slot))
			{
				sources = sources.Where(q => q.Key.CloseNodeAndTestStream == slot).ToArray();
				destinations = destinations.Where(q => q.Key.CloseNodeAndTestStream == slot).ToArray();
			}

			PrintSourceAssignments(sources);
			PrintDestAssignments(destinations);
		}

		private void PrintSourceAssignments(params KeyValuePair<ControlTokenRegistryTree, T0>[] assignments)
		{
			// An empty group prints a message and never reaches the loader.
			if(assignments.Length == 0)
			{
				Console.WriteLine("No source assignments.");
				return;
			}

			Console.WriteLine("Number of DSP source assignments: {0}", assignments.Length);
			sourceLoader.UnregisterEditor(assignments);
		}

		private void PrintDestAssignments(params KeyValuePair<ControlTokenRegistryTree, T1>[] assignments)
		{
			if(assignments.Length == 0)
			{
				Console.WriteLine("No dest assignments.");
				return;
			}

			Console.WriteLine("Number of DSP dest assignments: {0}", assignments.Length);
			destLoader.UnregisterEditor(assignments);
		}

		private Terminal[] FindTerminals(IconDesigner arguments)
		{
			ConnectionsManager connections = netManager.Connections;
			// Each connection yields both of its endpoints, and Distinct merges any terminal that
			// several connections share. For example, connections A–X and X–B produce A, X and B.
			// The query stays lazy, so the filters below stack until the final ToArray.
			IEnumerable<Terminal> terminals = connections.AllConnections.SelectMany(GetTerminals).Distinct();

			string domainName;
			if(arguments.QuoteOptions(urlList, out domainName))
			{
				Address address = netManager.Domains.Resolve(domainName);
				// A fully masked address means the name did not resolve. An address that is not a
				// host ID is also rejected. Both cases print an error and return null rather than
				// an empty array.
				if(address.IsFullyMasked)
				{
					Console.WriteLine("Error: no address could be recovered from \"{0}\".", domainName);
					return null;
				}

				if(!address.IsHostID)
				{
					Console.WriteLine("Error: address {0} (\"{1}\") does not represent a host domain.", address, domainName);
					return null;
				}

				terminals = terminals.Where(q => q.HostID == address.HostID);
			}

			uint terminalNumber;
			// The terminal number is matched against the terminal's Port.
			if(arguments.SortForm(cancelInitialized, out terminalNumber))
				terminals = terminals.Where(q => q.Port == terminalNumber);

			return terminals.ToArray();
		}

		private IEnumerable<KeyValuePair<ControlTokenRegistryTree, T0>> GetSourceAssignments(Terminal terminal)
		{
			return sourceSet.NavigateSolution(terminal);
		}

		private IEnumerable<KeyValuePair<ControlTokenRegistryTree, T1>> GetDestAssignments(Terminal terminal)
		{
			return destSet.NavigateSolution(terminal);
		}

		/// <summary>
		/// Yields TerminalA first, then TerminalB.
		/// </summary>
		private static IEnumerable<Terminal> GetTerminals(Connection terminal)
		{
			yield return terminal.TerminalA;
			yield return terminal.TerminalB;
		}
	}

	internal sealed class VectorFactoryRegistryTree
	{
		private const string HostOption			= "host";
		private const string InstalledOption	= "installed";

		/// <summary>
		/// A single static layout is shared by every print path. Its columns appear in the order
		/// listed, and each column reads its value from a streamer through its getter.
		/// </summary>
		private static readonly DirectoryLayout<SolutionOptionsRegistryTree> streamerLayout =
			new DirectoryLayout<SolutionOptionsRegistryTree>
			(
				new ToolboxConverter<SolutionOptionsRegistryTree>("signal types",		GetSignalTypes		),
				new ToolboxConverter<SolutionOptionsRegistryTree>("supports internal",	GetSupportsInternal	),
				new ToolboxConverter<SolutionOptionsRegistryTree>("type name",			GetTypeName		)
			);

		private readonly TeltanexFactoryRegistryTree netProvider;
		private readonly AssistantLoaderRegistryTree streamerRegistry;

		public VectorFactoryRegistryTree(TeltanexFactoryRegistryTree provider, AssistantLoaderRegistryTree registry)
		{
			netProvider = provider;
			streamerRegistry = registry;
		}

		public TeltanexScope SplitStore
		{
			get
			{
				// Each read of this property builds a new scope. The installed switch also accepts
				// the short form 's'.
				return new TeltanexScope("SIGnalTYPESTREAM",
				                       "Print information about streaming capabilities for supported signal types.",
				                       Execute,
				                       new PathHelper(HostOption,		"Filter by a specific host."),
				                       new SelectionConverter('s', InstalledOption, "Print all installed signal streamers"));
			}
		}

		private void Execute(IconDesigner arguments)
		{
			// The installed switch takes priority, so a host option given with it is ignored.
			if(arguments.LoadControl(InstalledOption))
				PrintInstalled();
			else
			{
				string hostName;
				if(arguments.QuoteOptions(HostOption, out hostName))
					PrintHost(hostName);
				else
					PrintAllHosts();
			}
		}

		private void PrintInstalled()
		{
			HashSet<SolutionOptionsRegistryTree> installed = streamerRegistry.UnregisterEditor;
			Console.WriteLine("Installed signal streamers ({0} in total):", installed.Count);
			Console.WriteLine(streamerLayout.SplitStore(installed));
		}

		private void PrintHost(string hostName)
		{
			Address address = netProvider.NavigateSolution.Domains.Resolve(hostName);
			// Resolution is checked here. The Address overload then also needs a domain name to be
			// registered for the address.
			if(address.IsFullyMasked)
			{
				Console.WriteLine("Error: failed to resolve a host from \"{0}\".", hostName);
				return;
			}

			PrintHost(address);
		}

		private void PrintHost(Address address)
		{
			// PrintAllHosts also calls this overload. An address with no name stops the report for
			// that host before anything else is printed.
			DomainName domainName = netProvider.NavigateSolution.Domains.Lookup(address);
			if(domainName == null)
			{
				Console.WriteLine("Error: no host associated with {0}.", address);
				return;
			}

			HostID hostID = address.HostID;

			// Streamers registered directly on the host are reported first. Terminal-level
			// streamers are reported afterwards, selected by the terminal's host ID.
			Dictionary<HostID, HashSet<SolutionOptionsRegistryTree>> byHost = streamerRegistry.InsertPane;
			if(!byHost.ContainsKey(hostID))
				Console.WriteLine("No internal signal streamers associated with {0}.", domainName);
			else
			{
				HashSet<SolutionOptionsRegistryTree> hostStreamers = byHost[hostID];
				Console.WriteLine("Signal streamers within {0} ({1} in total):", domainName, hostStreamers.Count);
				Console.WriteLine(streamerLayout.SplitStore(hostStreamers));
			}

			Dictionary<Terminal, HashSet<SolutionOptionsRegistryTree>> terminalData = streamerRegistry.LoadControl;

			KeyValuePair<Terminal, HashSet<SolutionOptionsRegistryTree>>[] terminalStreamers =
				terminalData.Where(q => q.Key.HostID == hostID).ToArray();

			// The total counts set sizes, so a terminal with an empty set adds nothing. If
			// terminals hold 2 and 0 streamers, the count is 2 and both terminals are still
			// listed. Only a total of 0 skips the list.
			int count = terminalStreamers.Sum(q => q.Value.Count);
			if(count == 0)
			{
				Console.WriteLine("No signal streamers associated with any terminals of {0}.", domainName);
				return;
			}

			Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):", domainName, count);

			foreach(var entry in terminalStreamers)
			{
				string terminalInfo = entry.Key.ToDecoratedString(netProvider.NavigateSolution);
				Console.WriteLine("At terminal {0}:", terminalInfo);
				Console.WriteLine(streamerLayout.SplitStore(entry.Value));
			}
		}

		private void PrintAllHosts()
		{
			// Every host is reported through its address, so this path skips name resolution but
			// still needs a reverse lookup.
			Host[] hosts = netProvider.NavigateSolution.Hosts.AllHosts;

			foreach(Address item in hosts.Select(GetAddress))
				PrintHost(item);
		}

		private static Address GetAddress(Host host)
		{
			return host.Address;
		}

		private static object GetSignalTypes(SolutionOptionsRegistryTree streamer)
		{
			return streamer.LoadWindow;
		}

		private static object GetSupportsInternal(SolutionOptionsRegistryTree streamer)
		{
			return ViewResolver.ConnectWindow(streamer.SupportsInternalStreams);
		}

		private static object GetTypeName(SolutionOptionsRegistryTree streamer)
		{
			// The column holds the streamer's runtime Type object, and the layout decides how to
			// render it.
			Type type = streamer.GetType();
			return type;
		}
	}
}
