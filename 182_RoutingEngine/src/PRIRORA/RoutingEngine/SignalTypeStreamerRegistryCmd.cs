/*
 * Defines a console command that reports the signal-type streamers held by a registry. Execute
 * picks one of three outputs. With the installed switch it lists every registered streamer. With a
 * host argument it resolves the text to an address, then prints that host's internal streamers and
 * the streamers at its terminals. Otherwise it repeats the per-host report for each host the
 * NetManager lists. Every table goes through one static tabulator of three columns.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine.Streaming;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    internal sealed class SignalTypeStreamerRegistryCmd
    {
        /// <summary>
        /// These names are used both to declare the command's arguments and to read them back in
        /// Execute, so the two uses must stay matched.
        /// </summary>
        private const string HostArgument = "host";
        private const string InstalledSwitch = "installed";

        private readonly IRoutingContext context;
        private readonly SignalTypeStreamerRegistry registry;

        public SignalTypeStreamerRegistryCmd(IRoutingContext context, SignalTypeStreamerRegistry registry)
        {
            this.context = context;
            this.registry = registry;
        }

        /// <summary>
        /// Static, so all instances share it; the type name column shows the runtime type of each
        /// streamer object.
        /// </summary>
        private static readonly Tabulator<IStreamsSignalTypes> tabulator =
            new Tabulator<IStreamsSignalTypes>(
                new ColumnDefinition<IStreamsSignalTypes>(
                    "signal types", r => r.SignalTypes),
                new ColumnDefinition<IStreamsSignalTypes>(
                    "supports internal", r => r.SupportsInternalStreams.ToCheckMarkString()),
                new ColumnDefinition<IStreamsSignalTypes>(
                    "type name", r => r.GetType()));

        public Cmd Command
        {
            get
            {
                return new Cmd(
                    "SignalTypeStreamers",
                    "Print information about streaming capabilities for supported signal types.",
                    Execute,
                    new OptionalArgument(HostArgument, "Filter by a specific host."),
                    new SwitchArgument('s', InstalledSwitch, "Print all installed signal streamers"));
            }
        }

        private void Execute(UserArgumentValues arguments)
        {
            // The switch wins: when it is present, any host argument given alongside it is
            // ignored.
            if (arguments.ArgumentIsPresent(InstalledSwitch))
            {
                PrintInstalledStreamers();
            }
            else if (arguments.GetValueForArgument(HostArgument, out string host))
            {
                PrintHost(host);
            }
            else
            {
                PrintAllHosts();
            }
        }

        private void PrintInstalledStreamers()
        {
            var signalStreamers = registry.SignalStreamers;
            Console.WriteLine("Installed signal streamers ({0} in total):", signalStreamers.Count);
            Console.WriteLine(tabulator.Tabulate(signalStreamers));
        }

        private void PrintHost(string hostText)
        {
            // A fully masked address counts as a failed resolution; the method prints an error and
            // does not reach the address overload.
            Address host = context.NetManager.Domains.Resolve(hostText);
            if (host.IsFullyMasked)
            {
                Console.WriteLine("Error: failed to resolve a host from \"{0}\".", hostText);
                return;
            }

            PrintHost(host);
        }

        private void PrintHost(Address address)
        {
            var hostId = address.HostID;
            // A null lookup means no host is associated with the address, and the method stops
            // before printing any streamer section.
            DomainName hostName = context.NetManager.Domains.Lookup(address);

            if (hostName == null)
            {
                Console.WriteLine("Error: no host associated with {0}.", address);
                return;
            }

            var internalStreamers = registry.InternalSignalStreamersByHostId;

            // A host with no internal streamers still goes on to the terminal section below.
            if (!internalStreamers.ContainsKey(hostId))
            {
                Console.WriteLine("No internal signal streamers associated with {0}.", hostName);
            }
            else
            {
                var signalStreamers = internalStreamers[hostId];
                Console.WriteLine("Signal streamers within {0} ({1} in total):", hostName, signalStreamers.Count);
                Console.WriteLine(tabulator.Tabulate(signalStreamers));
            }

            // Terminals are picked by comparing their HostID with the host's. The matches are
            // materialized once, so the total and the printing loop walk the same set.
            var terminalStreamers = registry
                .SignalStreamersByTerminal
                .Where(kvp => kvp.Key.HostID == hostId)
                .ToArray();

            // The total adds up streamers across all matching terminals. For example, terminals
            // holding 2 and 3 streamers give 5. A terminal with an empty list still gets its own
            // heading in the loop whenever the total is above zero.
            var count = terminalStreamers.Sum(kvp => kvp.Value.Count);
            if (count == 0)
            {
                Console.WriteLine("No signal streamers associated with any terminals of {0}.", hostName);
                return;
            }

            Console.WriteLine(
                "Signal streamers at terminals of {0} ({1} in total):", hostName, count);

            foreach (var kvp in terminalStreamers)
            {
                string terminalString =
                    kvp.Key.ToDecoratedString(context.NetManager, DecoratedStringFlags.IdQualified);

                Console.WriteLine("At terminal {0}:", terminalString);
                Console.WriteLine(tabulator.Tabulate(kvp.Value));
            }
        }

        private void PrintAllHosts()
        {
            // This calls the address overload directly and skips text resolution. A host whose
            // lookup fails prints an error, and the loop moves on to the next host.
            foreach (var addr in context.NetManager.Hosts.AllHosts.Select(h => h.Address))
            {
                PrintHost(addr);
            }
        }
    }
}
