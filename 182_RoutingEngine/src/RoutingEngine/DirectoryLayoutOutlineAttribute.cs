/*
 * Implements the console command "SignalTypeStreamers", which prints tables of signal-type
 * streamers taken from a SignalTypeStreamerRegistry. Execute picks one of three outputs: every
 * installed streamer, the streamers of one named host, or the streamers of every host. The host
 * paths resolve a name to an Address, look up its domain name, then print the host's internal
 * streamers and its per-terminal streamers. All tables share one static Tabulator, so every
 * listing has the same columns.
 */
using System;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
namespace PRIRORA.RoutingEngine
{
	internal sealed class DirectoryLayoutOutlineAttribute
	{
		private readonly Router router;
		private readonly SignalTypeStreamerRegistry streamerRegistry;
		private const string HostArgument = "host";
		private const string InstalledArgument = "installed";
		/// <summary>
		/// Columns are the streamer's signal types, a check mark for internal-stream support and
		/// its concrete type; the definition is static and used by every print path.
		/// </summary>
		private static readonly Tabulator<IStreamsSignalTypes> streamerTable = new Tabulator<IStreamsSignalTypes>(new ColumnDefinition<IStreamsSignalTypes>[] { new ColumnDefinition<IStreamsSignalTypes>("signal types", (IStreamsSignalTypes streamer) => streamer.SignalTypes), new ColumnDefinition<IStreamsSignalTypes>("supports internal", (IStreamsSignalTypes streamer) => streamer.SupportsInternalStreams.ToCheckMarkString()), new ColumnDefinition<IStreamsSignalTypes>("type name", (IStreamsSignalTypes streamer) => streamer.GetType()) });
		/// <summary>
		/// A new Cmd is built on each read: one optional positional host name and the -s switch for
		/// the installed listing.
		/// </summary>
		public Cmd RegisterTreeNode => new Cmd("SignalTypeStreamers", "Print information about streaming capabilities for supported signal types.", Execute, new Argument[2]
		{
			new OptionalArgument(HostArgument, "Filter by a specific host."),
			new SwitchArgument('s', InstalledArgument, "Print all installed signal streamers")
		});
		public DirectoryLayoutOutlineAttribute(Router router, SignalTypeStreamerRegistry streamerRegistry)
		{
			this.router = router;
			this.streamerRegistry = streamerRegistry;
		}
		/// <summary>
		/// Precedence is fixed: -s wins even if a host is given, a host alone prints that host, and
		/// with neither every host is printed.
		/// </summary>
		private void Execute(UserArgumentValues args)
		{
			if (args.ArgumentIsPresent(InstalledArgument))
			{
				PrintInstalledStreamers();
				return;
			}
			if (args.GetValueForArgument(HostArgument, out string hostName))
			{
				PrintStreamersForHost(hostName);
				return;
			}
			PrintStreamersForAllHosts();
		}
		private void PrintInstalledStreamers()
		{
			HashSet<IStreamsSignalTypes> signalStreamers = streamerRegistry.SignalStreamers;
			Console.WriteLine("Installed signal streamers ({0} in total):", signalStreamers.Count);
			Console.WriteLine(streamerTable.Tabulate(signalStreamers, false));
		}
		private void PrintStreamersForHost(string hostName)
		{
			Address address = NetManager.Instance.Domains.Resolve(hostName);
			// A fully masked result is treated as failure to resolve the name, so nothing is
			// printed for that host beyond the error.
			if (address.IsFullyMasked)
			{
				Console.WriteLine("Error: failed to resolve a host from \"{0}\".", hostName);
			}
			else
			{
				PrintStreamersForHost(address);
			}
		}
		private void PrintStreamersForHost(Address address)
		{
			DomainName domainName = NetManager.Instance.Domains.Lookup(address);
			// Without a domain name the method stops here, so neither the internal nor the
			// terminal section is printed for that address.
			if (domainName == null)
			{
				Console.WriteLine("Error: no host associated with {0}.", address);
				return;
			}
			HostID hostId = address.HostID;
			Dictionary<HostID, HashSet<IStreamsSignalTypes>> internalSignalStreamersByHostId = streamerRegistry.InternalSignalStreamersByHostId;
			// A host missing from the internal map only gets a notice; the terminal section below
			// is still printed.
			if (!internalSignalStreamersByHostId.ContainsKey(hostId))
			{
				Console.WriteLine("No internal signal streamers associated with {0}.", domainName);
			}
			else
			{
				HashSet<IStreamsSignalTypes> hashSet = internalSignalStreamersByHostId[hostId];
				Console.WriteLine("Signal streamers within {0} ({1} in total):", domainName, hashSet.Count);
				Console.WriteLine(streamerTable.Tabulate(hashSet, false));
			}
			// Terminal streamers are chosen by comparing each terminal's host ID with this host's.
			// The result is made into an array so the length check, the total and the loop all use
			// one pass of the filter.
			KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>>[] terminalStreamers = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Where(streamerRegistry.SignalStreamersByTerminal, (KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>> pair) => pair.Key.HostID == hostId));
			if (terminalStreamers.Length == 0)
			{
				Console.WriteLine("No signal streamers associated with any terminals of {0}.", domainName);
				return;
			}
			// The total adds up the set sizes of all matching terminals, e.g. two terminals
			// holding 2 and 3 streamers print 5.
			Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):", domainName, System.Linq.Enumerable.Sum(terminalStreamers, pair => pair.Value.Count));
			foreach (KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>> keyValuePair in terminalStreamers)
			{
				string arg = keyValuePair.Key.ToDecoratedString(DecoratedStringFlags.TerminalID);
				Console.WriteLine("At terminal " + arg + ":");
				Console.WriteLine(streamerTable.Tabulate(keyValuePair.Value, false));
			}
		}
		private void PrintStreamersForAllHosts()
		{
			// Each host goes straight to the Address overload, skipping name resolution; a host
			// with no domain name prints its error and the loop moves on.
			foreach (Address item in System.Linq.Enumerable.Select(NetManager.Instance.Hosts.AllHosts, (Host host) => host.Address))
			{
				PrintStreamersForHost(item);
			}
		}
	}
}
