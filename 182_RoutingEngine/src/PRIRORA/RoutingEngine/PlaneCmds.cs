/*
 * Provides a console command that prints which signal type streamers are installed and which
 * belong to each host or its terminals, plus extension methods that walk the router's streaming
 * nodes and streams. The command's Execute picks one of three print paths from the parsed
 * arguments and renders each group of streamers through one shared static table layout. The
 * extension methods build on each other: AllStreamingNodes feeds AllStreams, which FindStream,
 * StreamsFedBy and AllTraces then search or follow from feeding stream to fed stream.
 * ResolveToAddressedRoutesSpecifier turns a named routes specifier into addresses through the
 * global NetManager and reports the first name that fails as a Result code.
 */
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.Streaming;
using JetBrains.Annotations;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

#nullable enable

namespace PRIRORA.RoutingEngine
{
  using Router = RoutingEngine.Router;

  // Commands for showing the signal type streamers content
  internal sealed class SignalTypeStreamerCmds
  {
    /// <summary>
    /// Both dependencies are stored as given, and the printing methods read the registry every time
    /// they run.
    /// </summary>
    public SignalTypeStreamerCmds(Router router, SignalTypeStreamerRegistry signalTypeStreamers)
    {
      _router = router;
      _signalTypeStreamers = signalTypeStreamers;
    }

    /// <summary>
    /// Each read builds a new Cmd that binds Execute, an optional host argument and the 's' switch.
    /// </summary>
    [NotNull]
    public Cmd Cmd
    {
      get
      {
        return new Cmd(
          "SignalTypeStreamers",
          "Print information about streaming capabilities for supported signal types.",
          Execute,
          new OptionalArgument(kHostIdArg, "Filter by a specific host."),
          new SwitchArgument('s', kAllArg, "Print all installed signal streamers"));
      }
    }

    #region Private Stuff

    /// <summary>
    /// The switch takes precedence, so a host given together with it is ignored, and with neither
    /// argument every known host is printed in turn.
    /// </summary>
    private void Execute([NotNull]UserArgumentValues values)
    {
      if (values.ArgumentIsPresent(kAllArg))
      {
        PrintAllInstalled();
      }
      else if (values.GetValueForArgument(kHostIdArg, out string? hostAsString))
      {
        Print(hostAsString!);
      }
      else
      {
        PrintAll();
      }
    }

    private void PrintAllInstalled()
    {
      // Lists every registered streamer, whatever host or terminal it belongs to.
      var installed = _signalTypeStreamers.SignalStreamers;

      Console.WriteLine("Installed signal streamers ({0} in total):", installed.Count);
      Console.WriteLine(_tabulator.Tabulate(installed));
    }

    /// <summary>
    /// A resolved address that is fully masked counts as a failed lookup, so an error is printed
    /// and nothing else.
    /// </summary>
    private void Print([NotNull]string asSrting)
    {
      var address = NetManager.Instance.Domains.Resolve(asSrting);
      if (address.IsFullyMasked)
      {
        Console.WriteLine("Error: failed to resolve a host from \"{0}\".", asSrting);
        return;
      }

      Print(address);
    }

    /// <summary>
    /// Prints up to two sections for one host: streamers registered internally under its HostID,
    /// then streamers attached to any terminal whose address carries the same HostID.
    /// </summary>
    private void Print(Address address)
    {
      var terminalDomain = NetManager.Instance.Domains.Lookup(address);
      if (terminalDomain == null)
      {
        Console.WriteLine("Error: no host associated with {0}.", address);
        return;
      }

      var hostId = address.HostID;

      // Print internal streamers
      var internalSignalStreamersByHostId = _signalTypeStreamers.InternalSignalStreamersByHostId;
      // Checking the key first lets a host without internal streamers get a message instead of a
      // failed indexer lookup.
      if (!internalSignalStreamersByHostId.ContainsKey(hostId))
      {
        Console.WriteLine("No internal signal streamers associated with {0}.", terminalDomain);
      }
      else
      {
        var streamersByHost = internalSignalStreamersByHostId[hostId];

        Console.WriteLine("Signal streamers within {0} ({1} in total):",
                          terminalDomain, streamersByHost.Count);
        Console.WriteLine(_tabulator.Tabulate(streamersByHost));
      }

      // Print terminals' streamers
      var streamersByTerminalsOfHost =
        _signalTypeStreamers
          .SignalStreamersByTerminal
          .Where(kvp => kvp.Key.HostID == hostId)
          .ToArray();

      // The filtered pairs are copied into an array first, so the registry is scanned only once
      // for both this count and the loop below. A host whose terminals are present but have empty
      // lists still counts zero and gets the "no streamers" message.
      int numTerminalsStreamers = streamersByTerminalsOfHost.Sum(kvp => kvp.Value.Count);
      if (numTerminalsStreamers == 0)
      {
        Console.WriteLine("No signal streamers associated with any terminals of {0}.",
                          terminalDomain);
        return;
      }

      Console.WriteLine("Signal streamers at terminals of {0} ({1} in total):",
                        terminalDomain, numTerminalsStreamers);
      foreach (var terminalStreamers in streamersByTerminalsOfHost)
      {
        string terminalName = terminalStreamers.Key.ToDecoratedString(DecoratedStringFlags.ShortForm);
        Console.WriteLine("At terminal " + terminalName + ":");
        Console.WriteLine(_tabulator.Tabulate(terminalStreamers.Value));
      }
    }

    /// <summary>
    /// Reuses the per-host printer for each host known to NetManager, so every host gets its own
    /// sections or error lines.
    /// </summary>
    private void PrintAll()
    {
      foreach (var host in NetManager.Instance.Hosts.AllHosts.Select(x => x.Address))
      {
        Print(host);
      }
    }

    private const string kHostIdArg = "host";
    private const string kAllArg = "installed";

    private readonly Router _router;
    private readonly SignalTypeStreamerRegistry _signalTypeStreamers;

    /// <summary>
    /// Shared by every instance and every print path; the last column shows the runtime type of
    /// each streamer object.
    /// </summary>
    private static readonly Tabulator<IStreamsSignalTypes> _tabulator =
      new Tabulator<IStreamsSignalTypes>(
        new ColumnDefinition<IStreamsSignalTypes>(
          "signal types",
          s => s.SignalTypes),
        new ColumnDefinition<IStreamsSignalTypes>(
          "supports internal",
          s => s.SupportsInternalStreams.ToCheckMarkString()),
        new ColumnDefinition<IStreamsSignalTypes>(
          "type name",
          s => s.GetType()));

    #endregion
  }

  internal static class RouterStreamingExtensions
  {
    /// <summary>
    /// Looks up the streaming node for each known host's HostID and drops hosts that have none. The
    /// query is lazy, so hosts and nodes are read only when the result is enumerated.
    /// </summary>
    [Pure, NotNull, ItemNotNull]
    public static IEnumerable<StreamingNode> AllStreamingNodes([NotNull]this Router router)
    {
      var nodes = router.StreamManager.Nodes;
      return
        NetManager
          .Instance
          .Hosts
          .AllHosts
          .Select(x => x.Address.HostID)
          .Select(nodes.Get)
          .WhereNotNull();
    }

    [Pure, NotNull, ItemNotNull]
    public static IEnumerable<Stream> AllStreams([NotNull]this Router router)
    {
      return router.AllStreamingNodes().SelectMany(node => node.AllConnections());
    }

    /// <summary>
    /// A linear scan over every stream of every node that returns the first one with the matching
    /// runtime UID, or null when none matches.
    /// </summary>
    [CanBeNull]
    public static Stream FindStream([NotNull]this Router router, uint runtimeUid)
    {
      return router
               .AllStreams()
               .FirstOrDefault(t => t.RuntimeUid == runtimeUid);
    }

    [Pure, NotNull, ItemNotNull]
    public static IEnumerable<Stream> StreamsFedBy(
      [NotNull]this Router router,
      [NotNull]IStreamsOut feedingStreamOut)
    {
      // The cast to object makes this a reference comparison against the given stream. The results
      // are copied into an array, so each call returns a snapshot.
      return
        router
          .AllStreams()
          .OfType<IStreamsIn>()
          .Where(stream => (object?)GetFeedingStream(stream) == feedingStreamOut)
          .Cast<Stream>()
          .ToArray();
    }

    /// <summary>
    /// Returns null both for a null input and for a feeding stream that is not a Stream.
    /// </summary>
    [Pure, CanBeNull]
    public static Stream GetFeedingStream([CanBeNull]IStreamsIn streamIn)
    {
      return streamIn?.FeedingStream as Stream;
    }

    /// <summary>
    /// Seeds the path with the starting stream and lets the stack overload extend it.
    /// </summary>
    [NotNull, ItemNotNull]
    public static IEnumerable<IEnumerable<Stream>> AllTraces(
      [NotNull]this Router router,
      [NotNull]IStreamsOut stream)
    {
      var trace = new Stack<Stream>();
      trace.Push(stream as Stream);
      return AllTraces(router, trace);
    }

    /// <summary>
    /// Depth-first search that extends the path on the stack with every stream fed by its top. For
    /// example, if A feeds B and B feeds C, and C is not an IStreamsOut, the stack grows A, B, C
    /// and yields [A, B, C].
    /// </summary>
    [NotNull, ItemNotNull]
    public static IEnumerable<Stream[]> AllTraces(
      [NotNull]this Router router,
      [NotNull]Stack<Stream> trace)
    {
      IStreamsOut? last = trace.Peek() as IStreamsOut;
      if (last == null)
      {
        // A stack enumerates from top to bottom, so reversing it puts the starting stream first in
        // each yielded path.
        yield return trace.Reverse().ToArray();
      }
      else
      {
        // When the top is an IStreamsOut that feeds no stream, this loop does nothing and that
        // path yields no trace at all.
        foreach (var stream in router.StreamsFedBy(last))
        {
          // Recurse
          trace.Push(stream);
          foreach (var completeTrace in router.AllTraces(trace))
          {
            yield return completeTrace;
          }

          // Popping after each branch restores the shared stack before the next sibling is tried,
          // so later paths do not carry earlier branches.
          trace.Pop();
        }
      }
    }

    /// <summary>
    /// Resolves the client, then every source, then every destination. Any failure returns at once
    /// with a Result code naming the part that failed.
    /// </summary>
    [NotNull]
    public static Result ResolveToAddressedRoutesSpecifier([NotNull]this Router router,
                                       [NotNull]NamedRoutesSpecifier namedSpecifier,
                                       [CanBeNull]out AddressedRoutesSpecifier? specifier)
    {
      PriroraAssert.Assert(namedSpecifier != null);

      // Setting the out value to null first means every early error return leaves it null.
      specifier = null;

      // Gather source names
      var sourceNames = namedSpecifier.Sources.ToArray();
      var destinationNames = namedSpecifier.Destinations.ToArray();

      // Resolve client id
      HostID clientId;
      var clientName = namedSpecifier.ClientName;
      // Without a client name, the local host acts as the routing client.
      if (clientName == null)
      {
        // Local host
        clientId = NetManager.Instance.LocalId;
        router.Trace.TraceEvent(
          TraceEventType.Verbose,
          0,
          "ResolveToAddressedRoutesSpecifier: implicitly using local host {0} as routing client",
          clientId);
      }
      else
      {
        // Remote host
        Address address;
        // A FormatException thrown while resolving the name is mapped to UnknownClient rather than
        // passed to the caller.
        try
        {
          address = NetManager.Instance.Domains.Resolve(clientName, NetworkTypes.RoutingAssignerArgs.IoStyle.Read);
        }
        catch (FormatException)
        {
          router.Trace.TraceEvent(
            TraceEventType.Error,
            0,
            "ResolveToAddressedRoutesSpecifier: badly formatted client {0}",
            clientName);
          return Result.UnknownClient;
        }
        clientId = address.HostID;
        // An address that resolved to an unset HostID is also treated as an unknown client.
        if (!clientId.IsSet)
        {
          router.Trace.TraceEvent(
            TraceEventType.Error,
            0,
            "ResolveToAddressedRoutesSpecifier: unknown client {0}",
            clientName);
          return Result.UnknownClient;
        }
      }

      // Resolve source domains
      var sources = new List<Address>();
      foreach (var domainName in sourceNames)
      {
        try
        {
          var address = NetManager.Instance.Domains.Resolve(domainName, NetworkTypes.RoutingAssignerArgs.IoStyle.outbound);
          // Each source must be qualified at least to terminal level. Otherwise the whole call
          // fails and the sources gathered so far are dropped.
          if (address.QualifiedTo < Qualification.Terminal)
          {
            router.Trace.TraceEvent(
              TraceEventType.Error,
              0,
              "ResolveToAddressedRoutesSpecifier: unknown source domain '{0}'",
              domainName);
            return Result.UnknownSource;
          }

          router.Trace.TraceEvent(TraceEventType.Verbose,
                          0,
                          "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}",
                          address,
                          domainName);
          sources.Add(address);
        }
        catch (FormatException)
        {
          router.Trace.TraceEvent(TraceEventType.Error,
                          0,
                          "ResolveToAddressedRoutesSpecifier: badly formatted source domain '{0}'",
                          domainName);
          return Result.UnknownSource;
        }
      }

      // Resolve destination domains
      var destinations = new List<Address>();
      // Destinations get the same checks as sources, resolved with the inbound style and reported
      // as UnknownDestination.
      foreach (var domainName in destinationNames)
      {
        try
        {
          var address = NetManager.Instance.Domains.Resolve(domainName, NetworkTypes.RoutingAssignerArgs.IoStyle.inbound);
          if (address.QualifiedTo < Qualification.Terminal)
          {
            router.Trace.TraceEvent(
              TraceEventType.Error,
              0,
              "ResolveToAddressedRoutesSpecifier: unknown destination domain '{0}'",
              domainName);
            return Result.UnknownDestination;
          }

          router.Trace.TraceEvent(TraceEventType.Verbose,
                          0,
                          "ResolveToAddressedRoutesSpecifier: got '{0}' for '{1}",
                          address,
                          domainName);
          destinations.Add(address);
        }
        catch (FormatException)
        {
          router.Trace.TraceEvent(TraceEventType.Error,
                          0,
                          "ResolveToAddressedRoutesSpecifier: badly formatted destination domain '{0}'",
                          domainName);
          return Result.UnknownDestination;
        }
      }

      // Pack the results
      specifier = new AddressedRoutesSpecifier(
        sources, destinations)
      {
        ClientId = clientId,
        Layer = namedSpecifier.Layer,
        Behaviour = new RoutingBehaviour(FailurePolicy.Abort,
                                         namedSpecifier.ReplaceMode,
                                         false)
      };

      // Empty source or destination lists skip their loops and still succeed. The specifier is
      // built only once everything has resolved, using the Abort failure policy and the caller's
      // replace mode.
      return Result.Ok;
    }
  }
}
