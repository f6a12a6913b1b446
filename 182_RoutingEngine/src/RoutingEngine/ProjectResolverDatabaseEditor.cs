/*
 * Builds a console command that prints the streaming capabilities of the signal streamers held in
 * a SignalTypeStreamerRegistry. There are three modes: every installed streamer, the streamers of
 * one named host, or the streamers of every host in turn. Execute picks the mode. A host name is
 * resolved to an address and then looked up. For that host, its internal streamers and then the
 * streamers at each of its terminals are printed through one shared static Tabulator.
 * PrintForAllHosts goes through the address overload for each host, so a failure for one host
 * prints an error and the loop moves on.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    sealed class ProjectResolverDatabaseEditor
    {
        /// <summary>
        /// These names are used both when the command is declared and when Execute reads the
        /// values, so they must stay in step.
        /// </summary>
        const string HostArgument = "host";

        const string InstalledArgument = "installed";

        readonly IRoutingContext context;

        readonly SignalTypeStreamerRegistry registry;



        public ProjectResolverDatabaseEditor(IRoutingContext context, SignalTypeStreamerRegistry registry)
        {
            this.context = context;
            this.registry = registry;
        }

        /// <summary>
        /// The three columns are shared by every table printed here: the signal types,
        /// internal-stream support shown as a check mark, and the streamer's runtime type.
        /// </summary>
        static readonly Tabulator<IStreamsSignalTypes> Table = new Tabulator<IStreamsSignalTypes>
            (
                new ColumnDefinition<IStreamsSignalTypes>("signal types", s => s.SignalTypes),
                new ColumnDefinition<IStreamsSignalTypes>("supports internal", s => s.SupportsInternalStreams.ToCheckMarkString()),
                new ColumnDefinition<IStreamsSignalTypes>("type name", s => s.GetType())
            );

        /// <summary>
        /// A new Cmd is built on every access. It takes an optional host value and a -s switch,
        /// with Execute as its handler.
        /// </summary>
        public Cmd JoinCondition => new Cmd("SignalTypeStreamers", "Print information about streaming capabilities for supported signal types.", Execute, new OptionalArgument(HostArgument, "Filter by a specific host."), new SwitchArgument('s', InstalledArgument, "Print all installed signal streamers"));

        void Execute(UserArgumentValues arguments)
        {
            // The installed switch is tested first, so it wins over any host argument given with
            // it.
            if (arguments.ArgumentIsPresent(InstalledArgument))
            {
                PrintInstalled();
                return;
            }

            string hostName;

            if (arguments.GetValueForArgument(HostArgument, out hostName))
                PrintForHost(hostName);
            else
                PrintForAllHosts();
        }

        void PrintInstalled()
        {
            var streamers = registry.SignalStreamers;
            Console.WriteLine("Installed signal streamers ({0} in total):", streamers.Count);
            Console.WriteLine(Table.Tabulate(streamers, false));
        }

        void PrintForHost(string hostName)
        {
            var hostAddress = context.NetManager.Domains.Resolve(hostName);

            // A fully masked address is how a failed name resolution shows up here. Only the error
            // is printed.
            if (hostAddress.IsFullyMasked)
            {
                Console.WriteLine("Error: failed to resolve a host from \"{0}\".", hostName);
                return;
            }

            PrintForHost(hostAddress);
        }

        void PrintForHost(Address hostAddress)
        {
            // An address can resolve and still have no host behind it, so null is checked
            // separately.
            var host = context.NetManager.Domains.Lookup(hostAddress);

            if (host == null)
            {
                Console.WriteLine("Error: no host associated with {0}.", hostAddress);
                return;
            }

            // Internal streamers are keyed by host ID. Terminal streamers are keyed by terminal,
            // and are matched through the terminal's HostID.
            var hostId = hostAddress.HostID;

            var byHost = registry.InternalSignalStreamersByHostId;

            if (!byHost.ContainsKey(hostId))
                Console.WriteLine("No internal signal streamers associated with {0}.", host);
            else
            {
                var streamers = byHost[hostId];
                Console.WriteLine("Signal streamers within {0} ({1} in total):", host, streamers.Count);
                Console.WriteLine(Table.Tabulate(streamers, false));
            }

            // Materialised once so the count printed in the header matches the streamers listed
            // below it.
            var byTerminal = registry.SignalStreamersByTerminal.Where(p => p.Key.HostID == hostId).ToArray();
            // The total adds the list sizes over the host's terminals. For example, lists of 2 and
            // 3 streamers give 5.
            var terminalsForHost = byTerminal.Sum(p => p.Value.Count);

            // This return happens after the internal section has already been printed. A terminal
            // with an empty list still counts toward the sum.
            if (terminalsForHost == 0)
            {
                Console.WriteLine("No signal streamers associated with any terminals of {0}.", host);
                return;
            }

            Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):", host, terminalsForHost);

            foreach (var terminal in byTerminal)
            {
                // The terminal is labelled with its nickname-decorated string rather than a raw
                // number.
                var terminalNumber = terminal.Key.ToDecoratedString(context.NetManager, DecoratedStringFlags.UseNickname);
                Console.WriteLine("At terminal " + terminalNumber + ":");
                Console.WriteLine(Table.Tabulate(terminal.Value, false));
            }
        }

        void PrintForAllHosts()
        {
            // Each host is passed by address, so name resolution is skipped.
            foreach (var hostAddress in context.NetManager.Hosts.AllHosts.Select(h => h.Address))
                PrintForHost(hostAddress);
        }
    }
}
