/*
 * Exposes a console command that reports the registered signal-type streamers, formatted by one
 * shared three-column table. Execute picks exactly one mode: the installed switch takes precedence
 * over a host filter, and with neither, every host known to the net manager is printed. A host
 * string is resolved to an address and then to a domain name. For each host, streamers registered
 * under its host ID print first, then streamers grouped by terminals whose host ID matches.
 * Problems are reported as console lines rather than thrown.
 */
namespace PRIRORA.RoutingEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterp.OutputFormatting;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Connections;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.Streaming;

    internal sealed class MethodListMemoryResolver
    {
        private const string hostArgument = "host";
        private const string installedArgument = "installed";
        /// <summary>
        /// Static, so every instance shares one table; the last column shows each streamer's
        /// runtime type rather than a configured name.
        /// </summary>
        private static readonly Tabulator<IStreamsSignalTypes> streamerTable = new Tabulator<IStreamsSignalTypes>(
            new ColumnDefinition<IStreamsSignalTypes>("signal types", s => s.SignalTypes),
            new ColumnDefinition<IStreamsSignalTypes>("supports internal", s => s.SupportsInternalStreams.ToCheckMarkString()),
            new ColumnDefinition<IStreamsSignalTypes>("type name", s => s.GetType()));

        private readonly IRoutingContext context;
        private readonly SignalTypeStreamerRegistry registry;
        public MethodListMemoryResolver(IRoutingContext context, SignalTypeStreamerRegistry registry)
        {
            this.context = context;
            this.registry = registry;
        }

        /// <summary>
        /// A new Cmd is built on every read of this property; its argument names come from the
        /// constants that Execute queries.
        /// </summary>
        public Cmd ExtractComponent => new Cmd(
            "SignalTypeStreamers",
            "Print information about streaming capabilities for supported signal types.",
            Execute,
            new OptionalArgument(hostArgument, "Filter by a specific host."),
            new SwitchArgument('s', installedArgument, "Print all installed signal streamers"));

        private void Execute(UserArgumentValues arguments)
        {
            // Checked first, so when both the switch and a host are given, the host is ignored.
            if (arguments.ArgumentIsPresent(installedArgument))
            {
                PrintInstalledStreamers();
                return;
            }

            string host;
            // When no host value was supplied, control falls through to printing every host.
            if (arguments.GetValueForArgument(hostArgument, out host))
            {
                PrintHost(host);
                return;
            }

            PrintAllHosts();
        }

        private void PrintInstalledStreamers()
        {
            HashSet<IStreamsSignalTypes> streamers = registry.SignalStreamers;

            Console.WriteLine("Installed signal streamers ({0} in total):", streamers.Count);
            Console.WriteLine(streamerTable.Tabulate(streamers));
        }

        private void PrintHost(string host)
        {
            Address address = context.NetManager.Domains.Resolve(host);
            // A fully masked address is treated as a failed resolution, and nothing else is
            // printed for that input.
            if (address.IsFullyMasked)
            {
                Console.WriteLine(@"Error: failed to resolve a host from ""{0}"".", host);
                return;
            }

            PrintHost(address);
        }

        private void PrintHost(Address address)
        {
            // A null name means no host is associated with the address, so the registry is not
            // consulted at all.
            DomainName hostName = context.NetManager.Domains.Lookup(address);
            if (hostName == null)
            {
                Console.WriteLine("Error: no host associated with {0}.", address);
                return;
            }

            HostID hostID = address.HostID;
            Dictionary<HostID, HashSet<IStreamsSignalTypes>> internalStreamers = registry.InternalSignalStreamersByHostId;
            // A host ID with no internal entry gets a message instead of a table, but the terminal
            // section below still runs.
            if (internalStreamers.ContainsKey(hostID))
            {
                var signalTypeStreamers = internalStreamers[hostID];
                Console.WriteLine("Signal streamers within {0} ({1} in total):", hostName, signalTypeStreamers.Count);
                Console.WriteLine(streamerTable.Tabulate(signalTypeStreamers));
            }
            else
            {
                Console.WriteLine("No internal signal streamers associated with {0}.", hostName);
            }

            // Materialized once so that both the total below and the loop use the same filtered
            // snapshot.
            KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>>[] terminalStreamers =
                registry.SignalStreamersByTerminal.Where(x => x.Key.HostID == hostID).ToArray();
            // Counts streamers, not terminals: two matching terminals holding 3 and 0 streamers
            // give 3, and the empty terminal still gets a heading and an empty table.
            int terminalCount = terminalStreamers.Sum(x => x.Value.Count);
            // Covers both no matching terminals and matching terminals whose sets are all empty.
            if (terminalCount == 0)
            {
                Console.WriteLine("No signal streamers associated with any terminals of {0}.", hostName);
                return;
            }

            Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):", hostName, terminalCount);
            foreach (var kv in terminalStreamers)
            {
                string terminalName = kv.Key.ToDecoratedString(context.NetManager, DecoratedStringFlags.NoParentheses);
                Console.WriteLine(string.Format("At terminal {0}:", terminalName));
                Console.WriteLine(streamerTable.Tabulate(kv.Value));
            }
        }

        private void PrintAllHosts()
        {
            // Passes each address straight to the address overload, skipping string resolution; a
            // host without a name prints an error and the loop continues.
            foreach (var address in context.NetManager.Hosts.AllHosts.Select(host => host.Address))
            {
                PrintHost(address);
            }
        }
    }
}
