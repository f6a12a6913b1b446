/*
 * Implements the SignalTypeStreamers console command, which reports the streaming capabilities
 * held in a streamer registry. The Command property ties Execute to the command name and its two
 * arguments, and Execute chooses one of three reports. Host names are resolved to addresses
 * through the context's net manager. Each per-host report lists internal streamers keyed by host
 * id, then the streamers keyed by terminals of that host. All tables share one static column
 * layout.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine {
  internal sealed class SignalTypeStreamersCommand {
    private const string HostArgument = "host";
    private const string InstalledArgument = "installed";

    private readonly IRoutingContext context;
    private readonly SignalTypeStreamerRegistry registry;

    public SignalTypeStreamersCommand(IRoutingContext context, SignalTypeStreamerRegistry registry) {
      this.context = context;
      this.registry = registry;
    }

    /// <summary>
    /// Every report uses this layout; the last column shows the runtime type of each streamer
    /// object.
    /// </summary>
    private static readonly Tabulator<IStreamsSignalTypes> StreamersTabulator = new Tabulator<IStreamsSignalTypes>(
      new ColumnDefinition<IStreamsSignalTypes>("signal types", (e => e.SignalTypes)),
      new ColumnDefinition<IStreamsSignalTypes>("supports internal", (e => e.SupportsInternalStreams.ToCheckMarkString())),
      new ColumnDefinition<IStreamsSignalTypes>("type name", (e => e.GetType()))
      );

    public Cmd Command {
      get {
        return new Cmd("SignalTypeStreamers", "Print information about streaming capabilities for supported signal types.",
                       Execute,
                       new OptionalArgument(HostArgument, "Filter by a specific host."),
                       new SwitchArgument('s', InstalledArgument, "Print all installed signal streamers")
               );
      }
    }

    /// <summary>
    /// The installed switch takes precedence, so any host value given with it is ignored. With
    /// neither argument, every known host is reported.
    /// </summary>
    private void Execute(UserArgumentValues arguments) {
      if (arguments.ArgumentIsPresent(InstalledArgument)) {
        PrintInstalled();
        return;
      }

      string host;
      if (arguments.GetValueForArgument(HostArgument, out host)) {
        PrintForHost(host);
        return;
      }

      PrintForAllHosts();
    }

    private void PrintInstalled() {
      var streamers = registry.SignalStreamers;
      Console.WriteLine("Installed signal streamers ({0} in total):", streamers.Count);
      Console.WriteLine(StreamersTabulator.Tabulate(streamers));
    }

    private void PrintForHost(string host) {
      var address = context.NetManager.Domains.Resolve(host);
      // A fully masked result is treated as a failed resolution, so only the error is printed.
      if (address.IsFullyMasked) {
        Console.WriteLine("Error: failed to resolve a host from \"{0}\".", host);
        return;
      }

      PrintForHost(address);
    }

    /// <summary>
    /// A host with no internal streamers still goes on to the terminal section. Only a missing
    /// domain name stops the report early.
    /// </summary>
    private void PrintForHost(Address address) {
      var domainName = context.NetManager.Domains.Lookup(address);
      if (domainName == null) {
        Console.WriteLine("Error: no host associated with {0}.", address);
        return;
      }

      var hostId = address.HostID;

      var streamersByHostId = registry.InternalSignalStreamersByHostId;
      if (!streamersByHostId.ContainsKey(hostId))
        Console.WriteLine("No internal signal streamers associated with {0}.", domainName);
      else {
        var streamers = streamersByHostId[hostId];
        Console.WriteLine("Signal streamers within {0} ({1} in total):", domainName, streamers.Count);
        Console.WriteLine(StreamersTabulator.Tabulate(streamers));
      }

      // The filtered set is materialised once because it is read twice, for the total and for the
      // loop. For example, two terminals of this host holding 2 and 3 streamers give a total of 5,
      // followed by one table per terminal.
      var terminalStreamers = registry.SignalStreamersByTerminal.Where(e => e.Key.HostID == hostId).ToArray();
      var count = terminalStreamers.Sum(e => e.Value.Count);
      if (count == 0) {
        Console.WriteLine("No signal streamers associated with any terminals of {0}.", domainName);
        return;
      }

      Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):", domainName, count);
      foreach (var v in terminalStreamers) {
        var terminal = v.Key.ToDecoratedString(context.NetManager, DecoratedStringFlags.CompleteAddressOnly);
        Console.WriteLine($"At terminal {terminal}:");
        Console.WriteLine(StreamersTabulator.Tabulate(v.Value));
      }
    }

    /// <summary>
    /// An error for one host is printed and the loop moves on to the next host.
    /// </summary>
    private void PrintForAllHosts() {
      foreach (var address in from host in context.NetManager.Hosts.AllHosts
                              select host.Address) {
        PrintForHost(address);
      }
    }
  }
}
