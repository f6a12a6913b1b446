/*
 * A console command that prints tables of signal-type streamers from a SignalTypeStreamerRegistry,
 * using the routing context's NetManager to resolve hosts and to name them. The handler picks one
 * of three reports: every installed streamer, one host given by name, or every known host in turn.
 * The per-host report lists the host's internal streamers, then the streamers at each of its
 * terminals. All tables use one shared static Tabulator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
    internal sealed class XmlFileInfoActivityService
    {
        private readonly SignalTypeStreamerRegistry managerList;

        /// <summary>
        /// These argument names are used both in the command definition and in the handler's
        /// lookups, so editing one here changes both.
        /// </summary>
        private const string containerInstance = "host";
        private const string logCount = "installed";

        private readonly IRoutingContext versionAvailable;

        public XmlFileInfoActivityService(IRoutingContext categoryHeader, SignalTypeStreamerRegistry containerInstance)
        {
            versionAvailable = categoryHeader;
            managerList = containerInstance;
        }

        /// <summary>
        /// Shared table layout with one row per streamer, showing its signal types, a check mark
        /// for internal-stream support, and its runtime type. Parameters named categoryHeader hide
        /// this field, which is why some uses below qualify it with the class name.
        /// </summary>
        private static readonly Tabulator<IStreamsSignalTypes> categoryHeader = new Tabulator<IStreamsSignalTypes>(new ColumnDefinition<IStreamsSignalTypes>[]
        {
            new ColumnDefinition<IStreamsSignalTypes>("signal types", item => item.SignalTypes),
            new ColumnDefinition<IStreamsSignalTypes>("supports internal", item => item.SupportsInternalStreams.ToCheckMarkString()),
            new ColumnDefinition<IStreamsSignalTypes>("type name", item => item.GetType())
        });

        public Cmd CloseStub
        {
            get
            {
                return new Cmd("SignalTypeStreamers",
                               "Print information about streaming capabilities for supported signal types.",
                               QuoteOptions,
                               new OptionalArgument(containerInstance, "Filter by a specific host."),
                               new SwitchArgument('s', logCount, "Print all installed signal streamers"));
            }
        }

        private void QuoteOptions(UserArgumentValues categoryHeader)
        {
            // The switch takes precedence, so a host argument given with it is ignored. With
            // neither argument, every host is reported.
            if (categoryHeader.ArgumentIsPresent(logCount))
            {
                DeployDockingPane();
                return;
            }
            string host;
            if (categoryHeader.GetValueForArgument(containerInstance, out host))
            {
                IncreaseWindow(host);
                return;
            }
            InsertTeltanex();
        }

        private void DeployDockingPane()
        {
            HashSet<IStreamsSignalTypes> streamers = managerList.SignalStreamers;
            Console.WriteLine("Installed signal streamers ({0} in total):", streamers.Count);
            Console.WriteLine(categoryHeader.Tabulate(streamers, false));
        }

        private void IncreaseWindow(string categoryHeader)
        {
            Address address = versionAvailable.NetManager.Domains.Resolve(categoryHeader);
            // A fully masked address is how a failed name resolution shows up here.
            if (address.IsFullyMasked)
            {
                Console.WriteLine("Error: failed to resolve a host from \"{0}\".", categoryHeader);
                return;
            }
            IncreaseWindow(address);
        }

        private void IncreaseWindow(Address categoryHeader)
        {
            // The address must map back to a domain name, which labels every line of the report.
            DomainName domainName = versionAvailable.NetManager.Domains.Lookup(categoryHeader);
            if (domainName == null)
            {
                Console.WriteLine("Error: no host associated with {0}.", categoryHeader);
                return;
            }
            HostID hostId = categoryHeader.HostID;
            Dictionary<HostID, HashSet<IStreamsSignalTypes>> internalByHost = managerList.InternalSignalStreamersByHostId;
            // A host without internal streamers still goes on to the terminal report below.
            if (!internalByHost.ContainsKey(hostId))
                Console.WriteLine("No internal signal streamers associated with {0}.", domainName);
            else
            {
                HashSet<IStreamsSignalTypes> internalStreamers = internalByHost[hostId];
                Console.WriteLine("Signal streamers within {0} ({1} in total):", domainName, internalStreamers.Count);
                Console.WriteLine(XmlFileInfoActivityService.categoryHeader.Tabulate(internalStreamers, false));
            }
            // Terminals are matched to the host by HostID. The total sums set sizes: for example,
            // two terminals holding 3 and 0 streamers give 3, and the empty terminal still gets
            // its own heading.
            KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>>[] terminalPairs = managerList.SignalStreamersByTerminal.Where(pair => pair.Key.HostID == hostId).ToArray();
            int count = terminalPairs.Sum(pair => pair.Value.Count);
            if (count == 0)
            {
                Console.WriteLine("No signal streamers associated with any terminals of {0}.", domainName);
                return;
            }
            Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):", domainName, count);
            foreach (KeyValuePair<Terminal, HashSet<IStreamsSignalTypes>> entry in terminalPairs)
            {
                string terminalName = entry.Key.ToDecoratedString(versionAvailable.NetManager, DecoratedStringFlags.ShortHostID);
                Console.WriteLine($"At terminal {terminalName}:");
                Console.WriteLine(XmlFileInfoActivityService.categoryHeader.Tabulate(entry.Value, false));
            }
        }

        private void InsertTeltanex()
        {
            // Reports each host in turn. A host whose address has no domain name prints an error
            // line, and the loop continues.
            foreach (Address address in versionAvailable.NetManager.Hosts.AllHosts.Select(host => host.Address))
                IncreaseWindow(address);
        }
    }
}
