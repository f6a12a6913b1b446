/*
 * Registers the routing engine's terminal commands and formats stream listings for them.
 * BuilderAttributeDatabaseEditor is a shared MEF bootstrap part whose importing constructor
 * creates a ROUTER command level with Route and Streaming sub-levels. It attaches the commands
 * built by the individual editor classes, all of which share one routing context.
 * TreeNodeAttributeDatabaseEditor builds a column layout once per instance and uses it to print
 * streams as a table. That table can be headed by the owning node's domain name and stream count.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.CmdInterp.Args;
using PRIRORA.CmdInterp.CmdHandlers;
using PRIRORA.CmdInterp.OutputFormatting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.RoutingEngine
{
  /// <summary>
  /// Shared creation makes the container build one instance, so the command tree is registered
  /// once.
  /// </summary>
  [PartCreationPolicy(CreationPolicy.Shared)]
  [Export(typeof (IServerBootstrapComponent))]
  internal sealed class BuilderAttributeDatabaseEditor : ServerBootstrapComponent
  {
    [ImportingConstructor]
    private BuilderAttributeDatabaseEditor(IRoutingContext routingContext, SignalTypeStreamerRegistry streamerRegistry)
    {
      // The ROUTER level is added to the global interpreter first, and the Route and Streaming
      // sub-levels and their commands are hung under it afterwards.
      CmdLevel routerLevel = new CmdLevel("ROUTER", "Routing engine commands");
      Singleton<Interp>.Instance.AddCmd(routerLevel);
      CmdLevel routeLevel = routerLevel.FindOrAddLevel("Route", "Make, unmake and interrogate routes");
      OutlineEventArgsDatabaseEditor makeCommand = new OutlineEventArgsDatabaseEditor(routingContext);
      routeLevel.AddCmd(makeCommand.JoinCondition);
      SelectionInfoDatabaseEditor selectionCommand = new SelectionInfoDatabaseEditor(routingContext);
      routeLevel.AddCmd(selectionCommand.DisconnectStub);
      StoreContextDatabaseEditor storeCommand = new StoreContextDatabaseEditor(routingContext);
      routeLevel.AddCmd(storeCommand.ExtractControl);
      ControlSiteDatabaseEditor controlSiteCommand = new ControlSiteDatabaseEditor(routingContext);
      routeLevel.AddCmd(controlSiteCommand.DisconnectToolbox);
      ImageContextDatabaseEditor fileCommand = new ImageContextDatabaseEditor(routingContext);
      routeLevel.AddCmd(fileCommand.ExtractControl);
      CmdLevel streamingLevel = routerLevel.FindOrAddLevel("Streaming", "Interrogate streaming components");
      StubSettingsDatabaseEditor stubSettingsCommand = new StubSettingsDatabaseEditor(routingContext);
      streamingLevel.AddCmd(stubSettingsCommand.UncheckConnection);
      // Only the streaming resolver command also takes the streamer registry imported by this
      // constructor.
      ProjectResolverDatabaseEditor projectResolverCommand = new ProjectResolverDatabaseEditor(routingContext, streamerRegistry);
      streamingLevel.AddCmd(projectResolverCommand.JoinCondition);
    }
  }

  internal class TreeNodeAttributeDatabaseEditor
  {
    private readonly NetManager netManager;
    /// <summary>
    /// Built once in the constructor and reused for every listing.
    /// </summary>
    private readonly Tabulator<Stream> streamTable;

    public TreeNodeAttributeDatabaseEditor(IRoutingContext routingContext)
    {
      netManager = routingContext.NetManager;
      streamTable = BuildStreamTable(routingContext);
    }

    private static Tabulator<Stream> BuildStreamTable(IRoutingContext routingContext)
    {
      NetManager contextNetManager = routingContext.NetManager;
      // Node, source, destination, rx and tx cells all pass through this decorator, which renders
      // them with domains manager names.
      Func<INetDecoratable, string> decorate = item => item.ToDecoratedString(contextNetManager, DecoratedStringFlags.UseDomainsManagerNames);
      // Source and destination cells are blank for Address.FullyMasked. The rx, from, tx and to
      // columns reach the stream through an as-cast, which gives null for streams not implementing
      // IStreamsIn or IStreamsOut.
      return new Tabulator<Stream>(new ColumnDefinition<Stream>("id", stream => stream.RuntimeUid), new ColumnDefinition<Stream>("type", GetStreamKind), new ColumnDefinition<Stream>("node", stream => decorate(stream.NodeID)), new ColumnDefinition<Stream>("source", stream => stream.Source != Address.FullyMasked ? decorate(stream.Source) : string.Empty),
        new ColumnDefinition<Stream>("destination", stream => stream.Destination != Address.FullyMasked ? decorate(stream.Destination) : string.Empty), ColumnDefinition<Stream>.Build<IStreamsIn>("rx", stream => stream as IStreamsIn, streamsIn => decorate(streamsIn.Rx), null), ColumnDefinition<Stream>.Build<IStreamsOut>("tx", stream => stream as IStreamsOut, streamsOut => decorate(streamsOut.Tx), null), new ColumnDefinition<Stream>("usage", stream => stream.UsageCount),
        ColumnDefinition<Stream>.Build<IStreamsIn>("from", stream => stream as IStreamsIn, GetUpstreamId, null), ColumnDefinition<Stream>.Build<IStreamsOut>("to", stream => stream as IStreamsOut, streamsOut => GetDownstreamIds(routingContext, streamsOut), null));
    }

    /// <summary>
    /// The first matching type decides the label, and any other stream type gets an empty cell.
    /// </summary>
    private static string GetStreamKind(Stream stream)
    {
      if (stream is InternalStream)
      {
        return "[s->d]";
      }

      if (stream is OriginStream)
      {
        return "[s]->";
      }

      if (stream is ThroughStream)
      {
        return "->[]->";
      }

      if (stream is TerminalStream)
      {
        return "->[d]";
      }

      return string.Empty;
    }

    private static object GetUpstreamId(IStreamsIn streamsIn)
    {
      // With no upstream stream found, the cell value is null rather than an id.
      Stream upstream = TeltanexStackDatabaseEditor.BatchBuildMemory(streamsIn);
      if (upstream == null)
      {
        return null;
      }

      return upstream.RuntimeUid;
    }

    private static object GetDownstreamIds(IRoutingContext routingContext, IStreamsOut streamsOut)
    {
      if (streamsOut == null)
      {
        return null;
      }

      // An unused stream skips the downstream lookup. Otherwise the downstream ids are joined by
      // single spaces, for example '12 15' for two streams.
      if ((streamsOut as Stream).UsageCount == 0)
      {
        return null;
      }

      return TeltanexStackDatabaseEditor.InsertXmlFile(routingContext, streamsOut).Select(stream => stream.RuntimeUid).AsString(false, false, " ");
    }

    public void SortStream(StreamingNode node, IEnumerable<Stream> streams)
    {
      HostID hostId = node.LocalID;
      // The node's host ID is wrapped in an Address to look up its domain. With no domain, the
      // error is printed and no table follows.
      Domain domain = netManager.Domains.GetDomain(new Address(hostId));
      if (domain == null)
      {
        Console.WriteLine("Error: no known domain for node with ID {0}.", hostId);
        return;
      }

      // Null entries are dropped and the sequence is materialized once, so the printed total
      // matches the rows tabulated and streams is not enumerated twice.
      Stream[] streamArray = streams.WhereNotNull().ToArray();
      Console.WriteLine("Streams at {0} (total: {1})", domain.Name, streamArray.Length);
      DisconnectStub(streamArray);
    }

    public void DisconnectStub(IEnumerable<Stream> streams)
    {
      // A blank line follows each table.
      Console.WriteLine(streamTable.Tabulate(streams, false));
      Console.WriteLine();
    }
  }
}
