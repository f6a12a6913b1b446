/*
 * Provides a console command that reports the signal-type streamers held in a
 * SignalTypeStreamerRegistry. The Cmd built by DisposeGroup calls OnCommand, which picks one of
 * three reports: the full installed list, one named host, or every known host in turn. For each
 * host it prints the registry's internal streamers for that host ID, then the streamers grouped by
 * the host's terminals. All tables go through one shared tabulator.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using System;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
  internal sealed class ReferenceStreamDriveConverter
  {
    private const string HostArgumentName = "host";
    private const string InstalledArgumentName = "installed";
    private readonly Router router;
    private readonly SignalTypeStreamerRegistry streamerRegistry;

    public ReferenceStreamDriveConverter(Router router, SignalTypeStreamerRegistry streamerRegistry)
    {
      this.router = router;
      this.streamerRegistry = streamerRegistry;
    }

    /// <summary>
    /// A single static tabulator is shared by all instances. Its last column shows each streamer's
    /// runtime type.
    /// </summary>
    private static readonly Tabulator<IStreamsSignalTypes> streamersTabulator = new Tabulator<IStreamsSignalTypes>(
      new ColumnDefinition<IStreamsSignalTypes>("signal types",
        delegate (IStreamsSignalTypes cur) { return cur.SignalTypes; }),
      new ColumnDefinition<IStreamsSignalTypes>("supports internal",
        delegate (IStreamsSignalTypes cur) { return cur.SupportsInternalStreams.ToCheckMarkString(); }),
      new ColumnDefinition<IStreamsSignalTypes>("type name", delegate (IStreamsSignalTypes cur) { return cur.GetType(); })
    );

    /// <summary>
    /// Each read of this property builds a new Cmd. The installed switch can also be given as 's'.
    /// </summary>
    public Cmd DisposeGroup =>
      new Cmd(
        "SignalTypeStreamers",
        "Print information about streaming capabilities for supported signal types.",
        OnCommand,
        new OptionalArgument(HostArgumentName, "Filter by a specific host."),
        new SwitchArgument('s', InstalledArgumentName, "Print all installed signal streamers")
      );

    private void OnCommand(UserArgumentValues args)
    {
      // The installed switch takes precedence, so a host argument is ignored when both are
      // supplied.
      if (args.ArgumentIsPresent(InstalledArgumentName)) PrintInstalledStreamers();
      else if (args.GetValueForArgument(HostArgumentName, out string hostDomain)) PrintHostStreamers(hostDomain);
      else PrintAllHostStreamers();
    }

    private void PrintInstalledStreamers()
    {
      var content = streamerRegistry.SignalStreamers;
      Console.WriteLine("Installed signal streamers ({0} in total):", content.Count);
      Console.WriteLine(streamersTabulator.Tabulate(content, false));
    }

    private void PrintHostStreamers(string hostDomain)
    {
      // A fully masked result is treated as failure to resolve the name.
      Address hostAddress = NetManager.Instance.Domains.Resolve(hostDomain);
      if (hostAddress.IsFullyMasked)
      {
        Console.WriteLine("Error: failed to resolve a host from \"{0}\".", hostDomain);
        return;
      }

      // The Address overload does the work so that PrintAllHostStreamers can reuse it without
      // resolving names.
      PrintHostStreamers(hostAddress);
    }

    private void PrintHostStreamers(Address hostAddress)
    {
      // A resolved address with no domain name is reported and nothing else is printed for it.
      var domainName = NetManager.Instance.Domains.Lookup(hostAddress);
      if (domainName == null)
      {
        Console.WriteLine("Error: no host associated with {0}.", hostAddress);
        return;
      }

      // Both registry lookups below key on the HostID part of the address.
      HostID targetHost = hostAddress.HostID;
      var streamersByHost = streamerRegistry.InternalSignalStreamersByHostId;
      // A host with no internal streamers prints a message but still goes on to the terminal
      // report.
      if (!streamersByHost.ContainsKey(targetHost))
      {
        Console.WriteLine("No internal signal streamers associated with {0}.", domainName);
      }
      else
      {
        var hostStreamers = streamersByHost[targetHost];
        Console.WriteLine("Signal streamers within {0} ({1} in total):", domainName, hostStreamers.Count);
        Console.WriteLine(streamersTabulator.Tabulate(hostStreamers, false));
      }

      // The filtered pairs are materialized so that the sum and the loop below enumerate them
      // once.
      var terminalStreamers = streamerRegistry.SignalStreamersByTerminal.Where(kvp => { return kvp.Key.HostID == targetHost; })
        .ToArray();

      // This counts streamers, not terminals. For two terminals holding 3 and 0 streamers the
      // total is 3, and the loop still prints a heading and an empty table for the terminal with
      // 0.
      int numTerminalStreamers = terminalStreamers.Sum(kvp => kvp.Value.Count);
      if (numTerminalStreamers == 0)
      {
        Console.WriteLine("No signal streamers associated with any terminals of {0}.", domainName);
      }
      else
      {
        Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):", domainName, numTerminalStreamers);
        foreach (var cur in terminalStreamers)
        {
          string terminalIDStr = cur.Key.ToDecoratedString();
          Console.WriteLine("At terminal " + terminalIDStr + ":");
          Console.WriteLine(streamersTabulator.Tabulate(cur.Value, false));
        }
      }
    }

    private void PrintAllHostStreamers()
    {
      // Each host goes through the Address overload. A host whose address has no domain name
      // prints an error and the loop moves on.
      foreach (Address cur in NetManager.Instance.Hosts.AllHosts.Select(delegate (Host t) { return t.Address; }))
        PrintHostStreamers(cur);
    }
  }
}
