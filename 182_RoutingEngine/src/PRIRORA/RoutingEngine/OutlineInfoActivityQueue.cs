/*
 * Provides a "SignalTypeStreamers" console command that prints tables of signal-type streamers
 * from a registry. With the installed switch it lists every registered streamer. With a host
 * argument it resolves that host and lists the host's internal streamers and those at its
 * terminals. With neither, it repeats the per-host report for each known host. One static
 * tabulator formats every table with the same columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static PRIRORA.SolraLor.DecoratedStringFlags;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;


namespace PRIRORA.RoutingEngine
{
	internal sealed class OutlineInfoActivityQueue
	{
		const string currentKeywords = "host";
		const string firstUserData = "installed";


		/// <summary>
		/// Columns: the signal types, a check mark for internal stream support, and the streamer's
		/// runtime type.
		/// </summary>
		static readonly Tabulator<IStreamsSignalTypes> queryHeader = new Tabulator<IStreamsSignalTypes>(
			new ColumnDefinition<IStreamsSignalTypes>("signal types", v => v.SignalTypes),
			new ColumnDefinition<IStreamsSignalTypes>("supports internal", v => v.SupportsInternalStreams.ToCheckMarkString()),
			new ColumnDefinition<IStreamsSignalTypes>("type name", v => v.GetType()));

		readonly Router timerMap;
		readonly SignalTypeStreamerRegistry nodeLength;

		public OutlineInfoActivityQueue(Router queryHeader, SignalTypeStreamerRegistry currentKeywords)
		{
			timerMap = queryHeader;
			nodeLength = currentKeywords;
		}

		public Cmd JoinCommand =>
			new Cmd("SignalTypeStreamers", "Print information about streaming capabilities for supported signal types.", ChangeVector,
			        new OptionalArgument(currentKeywords, "Filter by a specific host."),
			        new SwitchArgument('s', firstUserData, "Print all installed signal streamers"));

		/// <summary>
		/// The installed switch takes precedence over a host value; with no arguments, all hosts
		/// are reported.
		/// </summary>
		void ChangeVector(UserArgumentValues queryHeader)
		{
			if (queryHeader.ArgumentIsPresent(firstUserData))
				DeleteStub();
			else if (queryHeader.GetValueForArgument(currentKeywords, out string hostNameOrId)) ClosePartition(hostNameOrId);
			else IncreasePlugin();
		}

		void DeleteStub()
		{
			var signalTypeStreamers = nodeLength.SignalStreamers;
			Console.WriteLine($"Installed signal streamers ({signalTypeStreamers.Count} in total):");
			Console.WriteLine(queryHeader.Tabulate(signalTypeStreamers, false));
		}

		/// <summary>
		/// A name or ID that resolves to a fully masked address is reported as an error and nothing
		/// else is printed.
		/// </summary>
		void ClosePartition(string queryHeader)
		{
			var address = NetManager.Instance.Domains.Resolve(queryHeader);

			if (address.IsFullyMasked)
			{
				Console.WriteLine($"Error: failed to resolve a host from \"{queryHeader}\".");
				return;
			}

			ClosePartition(address);
		}

		/// <summary>
		/// Used both for a single requested host and for each host in IncreasePlugin. An address
		/// with no associated domain name is rejected before any streamer lookup.
		/// </summary>
		void ClosePartition(Address queryHeader)
		{
			var cmdActivityQueue = new ProcessLoaderActivityQueue();

			var host = NetManager.Instance.Domains.Lookup(queryHeader);
			if (host == default(DomainName))
			{
				Console.WriteLine($"Error: no host associated with {queryHeader}.");
				return;
			}

			// Stores the host ID in the predicate object so the terminal filter below can compare
			// against it.
			cmdActivityQueue.queryHeader = queryHeader.HostID;

			var streamers = nodeLength.InternalSignalStreamersByHostId;
			// Internal streamers are keyed directly by host ID. A missing key prints a message,
			// but the method still goes on to the terminal listing.
			if (streamers.ContainsKey(cmdActivityQueue.queryHeader))
			{
				var signalTypes = streamers[cmdActivityQueue.queryHeader];
				Console.WriteLine($"Signal streamers within {host} ({signalTypes.Count} in total):");
				Console.WriteLine(OutlineInfoActivityQueue.queryHeader.Tabulate(signalTypes, false));
			}
			else
				Console.WriteLine($"No internal signal streamers associated with {host}.");

			var terminalStreamers = nodeLength.SignalStreamersByTerminal;

			var hostStreamers = terminalStreamers.Where(cmdActivityQueue.FindStore).ToArray();
			// Counts streamers across all matching terminals; two terminals holding 2 and 3
			// streamers give 5. No matching terminals, or only empty sets, give 0 and end the
			// report for this host.
			var numHostStreamers = hostStreamers.Sum(pair => pair.Value.Count);
			if (numHostStreamers == 0)
			{
				Console.WriteLine($"No signal streamers associated with any terminals of {host}.");
				return;
			}

			Console.WriteLine($"Signal streamers at terminals of {host} ({numHostStreamers} in total):");

			foreach (var pair in hostStreamers)
			{
				var decoratedTerminalStr = pair.Key.ToDecoratedString(TerminalNameAssigned);
				Console.WriteLine($"At terminal {decoratedTerminalStr}:");
				Console.WriteLine(OutlineInfoActivityQueue.queryHeader.Tabulate(pair.Value, false));
			}
		}

		/// <summary>
		/// Each host is handled on its own, so a host without a domain name prints its error and
		/// the loop moves on to the next.
		/// </summary>
		void IncreasePlugin()
		{
			var queryHeader = NetManager.Instance.Hosts.AllHosts
			                            .Select(v => v.Address);

			foreach (var v in queryHeader)
				ClosePartition(v);
		}


		/// <summary>
		/// Selects registry entries whose terminal belongs to the stored host ID.
		/// </summary>
		sealed class ProcessLoaderActivityQueue
		{
			internal HostID queryHeader;

			internal bool FindStore(KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>> queryHeader) =>
				queryHeader.Key.HostID == this.queryHeader;
		}
	}
}
