/*
 * Implements a console command that reports signal-type streamers, using a streamer registry and
 * the routing context's network manager. Execute picks one of three views. The installed switch
 * lists every registered streamer. A host argument resolves that host and prints its internal and
 * per-terminal streamers. With neither, each known host is printed in turn. All views render rows
 * through one shared static table and write straight to the console. When resolution or lookup
 * fails, the command prints an error line and returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class SignalTypeStreamersCommand
    {
        /// <summary>
        /// These argument names are shared by the Cmd definition and the lookups in Execute, so the
        /// two must stay in step.
        /// </summary>
        private const string HostArgument      = "host";
        private const string InstalledArgument = "installed";

        private readonly IRoutingContext            routingContext;
        private readonly SignalTypeStreamerRegistry streamerRegistry;

        public SignalTypeStreamersCommand
        (
            IRoutingContext            routingContext,
            SignalTypeStreamerRegistry streamerRegistry
        )
        {
            this.routingContext   = routingContext;
            this.streamerRegistry = streamerRegistry;
        }

        /// <summary>
        /// This column layout is used by every listing; the third column shows each streamer's
        /// runtime type rather than one of its properties.
        /// </summary>
        private static readonly Tabulator<IStreamsSignalTypes> SignalTypesTable = new Tabulator<IStreamsSignalTypes>
        (
            new ColumnDefinition<IStreamsSignalTypes>
                ("signal types",
                 z => z.SignalTypes
                ),
            new ColumnDefinition<IStreamsSignalTypes>
                ("supports internal",
                 z => z.SupportsInternalStreams.ToCheckMarkString()
                ),
            new ColumnDefinition<IStreamsSignalTypes>
                ("type name",
                 z => z.GetType()
                )
        );

        /// <summary>
        /// A new Cmd is built on each read of this property, bound to this instance's Execute.
        /// </summary>
        public Cmd Command => new Cmd
            ("SignalTypeStreamers",
             "Print information about streaming capabilities for supported signal types.",
             Execute,
             new OptionalArgument(HostArgument,
                                  "Filter by a specific host."),
             new SwitchArgument('s', InstalledArgument,
                                  "Print all installed signal streamers")
            );

        private void Execute(UserArgumentValues arguments)
        {
            // The switch takes precedence over a host filter: when both are given, only the
            // installed list is printed.
            if (arguments.ArgumentIsPresent(InstalledArgument))
            {
                PrintInstalledStreamers();
                return;
            }

            if (arguments.GetValueForArgument(HostArgument, out string hostCmdIdentifier))
            {
                PrintHost(hostCmdIdentifier);
                return;
            }

            PrintAllHosts();
        }

        private void PrintInstalledStreamers()
        {
            HashSet<IStreamsSignalTypes> systems = streamerRegistry.SignalStreamers;

            Console.WriteLine("Installed signal streamers ({0} in total):", systems.Count);
            Console.WriteLine(SignalTypesTable.Tabulate(systems, false));
        }

        private void PrintHost(string hostIdentifier)
        {
            // A fully masked address is how failed resolution shows up here, so it is checked
            // before the address is used any further.
            Address addr = routingContext.NetManager.Domains.Resolve(hostIdentifier);

            if (addr.IsFullyMasked)
            {
                Console.WriteLine("Error: failed to resolve a host from \"{0}\".",
                                  hostIdentifier);

                return;
            }

            PrintHost(addr);
        }

        private void PrintHost(Address address)
        {
            // Having a resolvable address and having a domain name are separate checks; an address
            // with no name stops here before any streamer lookup.
            DomainName         name    = routingContext.NetManager.Domains.Lookup(address);

            if (name == null)
            {
                Console.WriteLine("Error: no host associated with {0}.", address);
                return;
            }

            var                hostId  = address.HostID;
            var                streamer = streamerRegistry.InternalSignalStreamersByHostId;

            // Internal streamers are keyed by host id. A host missing from that map gets a
            // message, but the terminal section below still runs.
            if (streamer.ContainsKey(hostId))
            {
                var system = streamer[hostId];

                Console.WriteLine("Signal streamers within {0} ({1} in total):", name, system.Count);
                Console.WriteLine(SignalTypesTable.Tabulate(system, false));
            }
            else
            {
                Console.WriteLine("No internal signal streamers associated with {0}.", name);
            }

            var terminalstreamer = streamerRegistry.SignalStreamersByTerminal;
            // Terminal streamers are keyed per terminal, so this host's entries are picked by
            // comparing each key's host id. ToArray lets the same filtered set be both summed and
            // iterated.
            var entries = terminalstreamer
                          .Where (z => z.Key.HostID == hostId)
                          .ToArray();

            // The total counts streamers, not terminals. For example, terminals holding 2 and 1
            // streamers give 3. If every matching terminal holds an empty set, the total is 0 and
            // the section is skipped.
            int count = entries.Sum(z => z.Value.Count);

            if (count == 0)
            {
                Console.WriteLine(
                    "No signal streamers associated with any terminals of {0}.",
                    name);

                return;
            }

            Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):",
                              name,
                              count);

            // A terminal whose set is empty still gets a heading and an empty table whenever
            // another terminal of the host pushes the total above zero.
            foreach (var item in entries)
            {
                string terminal = item.Key.ToDecoratedString
                (
                    routingContext.NetManager,
                    DecoratedStringFlags.IncludeHostId
                );

                Console.WriteLine("At terminal " + terminal + ":");
                Console.WriteLine(SignalTypesTable.Tabulate(item.Value, false));
            }
        }

        /// <summary>
        /// This view calls the Address overload directly, so the identifier resolution step is
        /// skipped and each host gets its own block of output.
        /// </summary>
        private void PrintAllHosts()
        {
            foreach (Address addr in
                     routingContext
                         .NetManager
                         .Hosts
                         .AllHosts
                         .Select (z => z.Address))
            {
                PrintHost(addr);
            }
        }
    }
}
