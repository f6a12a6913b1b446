/*
 * Implements the "SignalTypeStreamers" command, which prints signal streamers from a
 * SignalTypeStreamerRegistry as tables. The -s switch lists every installed streamer. A host
 * argument reports one host, and with neither argument every known host is reported in turn. A
 * host report has two parts: the streamers registered internally under its host ID, then the
 * streamers registered at each of its terminals, chosen by a HostFilter that matches the
 * terminal's host ID.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Provides a command for printing information about signal streaming capabilities.
    /// </summary>
    internal sealed class MemoryStreamSymbolSite
    {
        private const string HostArgument = "host";
        private const string InstalledArgument = "installed";

        /// <summary>
        /// This single static table serves every printout. Its last column shows each streamer's
        /// runtime type.
        /// </summary>
        private static readonly Tabulator<IStreamsSignalTypes> streamerTable =
            new Tabulator<IStreamsSignalTypes>(
                new ColumnDefinition<IStreamsSignalTypes>("signal types", e => e.SignalTypes),
                new ColumnDefinition<IStreamsSignalTypes>("supports internal",
                    e => e.SupportsInternalStreams.ToCheckMarkString()),
                new ColumnDefinition<IStreamsSignalTypes>("type name", e => e.GetType()));

        private readonly Router router;
        private readonly SignalTypeStreamerRegistry registry;


        public MemoryStreamSymbolSite(Router router, SignalTypeStreamerRegistry registry)
        {
            this.router = router;
            this.registry = registry;
        }


        public Cmd DisposeFunction =>
            new Cmd("SignalTypeStreamers",
                "Print information about streaming capabilities for supported signal types.", Execute,
                new OptionalArgument(HostArgument, "Filter by a specific host."),
                new SwitchArgument('s', InstalledArgument, "Print all installed signal streamers"));


        private void Execute(UserArgumentValues args)
        {
            // The -s switch takes precedence, so any host argument given with it is ignored.
            if (args.ArgumentIsPresent(InstalledArgument))
            {
                PrintInstalledStreamers();
                return;
            }

            if (args.GetValueForArgument(HostArgument, out var host))
            {
                PrintStreamersForHost(host);
                return;
            }

            PrintStreamersForAllHosts();
        }

        private void PrintInstalledStreamers()
        {
            var streamers = registry.SignalStreamers;
            Console.WriteLine("Installed signal streamers ({0} in total):", streamers.Count);
            Console.WriteLine(streamerTable.Tabulate(streamers));
        }

        private void PrintStreamersForHost(string host)
        {
            var address = NetManager.Instance.Domains.Resolve(host);
            // Only an unresolvable name is caught here. A resolved address that has no domain name
            // is reported by the Address overload.
            if (address.IsFullyMasked)
            {
                Console.WriteLine("Error: failed to resolve a host from \"{0}\".", host);
                return;
            }

            PrintStreamersForHost(address);
        }

        private void PrintStreamersForHost(Address hostAddress)
        {
            // The filter's host ID must be set before the Where call at the terminal step, which
            // reads it through Matches.
            var context = new HostFilter();

            var domainName = NetManager.Instance.Domains.Lookup(hostAddress);
            if (domainName == null)
            {
                Console.WriteLine("Error: no host associated with {0}.", hostAddress);
                return;
            }

            context.hostId = hostAddress.HostID;

            var dictionary = registry.InternalSignalStreamersByHostId;
            // A host with no internal streamers still gets its terminal streamers reported below.
            if (dictionary.ContainsKey(context.hostId))
            {
                var streamersAtHost = dictionary[context.hostId];
                Console.WriteLine("Signal streamers within {0} ({1} in total):", domainName, streamersAtHost.Count);
                Console.WriteLine(streamerTable.Tabulate(streamersAtHost));
            }
            else
                Console.WriteLine("No internal signal streamers associated with {0}.", domainName);

            var streamersPerTerminal = registry.SignalStreamersByTerminal.Where(context.Matches).ToArray();
            // The total adds up the set sizes across the host's terminals. For example, two
            // terminals holding 2 and 3 streamers give 5. The total is 0 when the host has no
            // terminal entries or only empty sets, and then nothing is listed per terminal.
            var count = streamersPerTerminal.Sum(pair => pair.Value.Count);
            if (count == 0)
            {
                Console.WriteLine("No signal streamers associated with any terminals of {0}.", domainName);
                return;
            }

            Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):", domainName, count);
            // Once the total is positive, every matching terminal gets a heading and a table,
            // including a terminal whose set is empty.
            foreach (var pair in streamersPerTerminal)
            {
                var streamers = pair.Value;
                var terminal = pair.Key;
                var tString = terminal.ToDecoratedString();
                Console.WriteLine($"At terminal {tString}:");
                Console.WriteLine(streamerTable.Tabulate(streamers));
            }
        }

        private void PrintStreamersForAllHosts()
        {
            // Each host goes through the Address overload, so a host without a domain name prints
            // its own error and the loop carries on.
            foreach (var address in NetManager.Instance.Hosts.AllHosts.Select(host => host.Address))
                PrintStreamersForHost(address);
        }


        #region helpers

        private sealed class HostFilter
        {
            public HostID hostId;

            /// <summary>
            /// An entry matches when its terminal key belongs to the host captured in hostId.
            /// </summary>
            internal bool Matches(KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>> entry)
            {
                return entry.Key.HostID == hostId;
            }
        }

        #endregion
    }
}
