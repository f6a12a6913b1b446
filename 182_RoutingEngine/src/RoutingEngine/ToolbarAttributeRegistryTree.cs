/*
 * Provides the "Streaming" console command and runs its queries over the routing engine's streams.
 * Execute tries three modes in a fixed order: a single stream by runtime ID (optionally expanded
 * into its pathways), one node chosen by host name, or every node the engine lists. The node modes
 * pick stream sets from the internal, originating, through and terminating switches and narrow
 * them by terminal port. Each node's table is then printed through a shared
 * AssemblyTokenRegistryTree.
 */
using PRIRORA.UtilsLib;
using System.Linq;
using System;
using PRIRORA.SolraLor;
using System.Collections.Generic;
using PRIRORA.RoutingEngine;
using static System.Console;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
  internal sealed class ToolbarAttributeRegistryTree
  {
    private const string StreamIdSwitch = "streamId";
    private const string PathSwitch = "path";
    private const string NodeNameSwitch = "nodeName";
    private const string TerminalNumberSwitch = "terminalNumber";
    private const string InternalSwitch = "internal";
    private const string OriginatingSwitch = "originating";
    private const string ThroughSwitch = "through";
    private const string TerminatingSwitch = "terminating";

    private readonly TeltanexFactoryRegistryTree engine;
    /// <summary>
    /// Created once from the same engine, so every query in this command formats streams with the
    /// same column layout.
    /// </summary>
    private readonly AssemblyTokenRegistryTree streamPrinter;

    public ToolbarAttributeRegistryTree( TeltanexFactoryRegistryTree engine )
    {
      this.engine = engine;
      streamPrinter = new AssemblyTokenRegistryTree( engine );
    }

    private static IEnumerable<DeviceStreamRegistryTree> FilterByTerminal( IconDesigner args, IEnumerable<DeviceStreamRegistryTree> streams )
    {
      // Without the terminal switch the streams pass through unfiltered.
      if ( !args.DisconnectDialog( TerminalNumberSwitch, out int port ) ) return streams;
      return streams.Where( stream => IsAtPort( stream, port ) );
    }

    private static bool IsAtPort( DeviceStreamRegistryTree stream, int port )
    {
      var rxStream = stream as DatabaseEditorRegistryTree;
      // A stream is checked as both a receive and a transmit stream and matches if either terminal
      // is on the port. For example, port 3 keeps a stream whose transmit terminal is port 3 even
      // when its receive terminal is port 1.
      if ( rxStream != null && rxStream.Rx.Terminal.Port == port ) return true;
      var txStream = stream as TreeNodeLoaderRegistryTree;
      return txStream != null && txStream.Tx.Terminal.Port == port;
    }

    private static IEnumerable<IEnumerable<DeviceStreamRegistryTree>> GetRequestedStreamSets( TemplateSetRegistryTree node, IconDesigner args )
    {
      // Each set switch given adds one set, and the sets are combined in this order, so a stream
      // present in two requested sets appears twice.
      if ( args.LoadControl( InternalSwitch ) ) yield return node.RebuildImage;
      if ( args.LoadControl( OriginatingSwitch ) ) yield return node.ResolveDockingPane;
      if ( args.LoadControl( ThroughSwitch ) ) yield return node.CheckMenuItem;
      if ( args.LoadControl( TerminatingSwitch ) ) yield return node.HideMethod;
    }

    private static IEnumerable<DeviceStreamRegistryTree> GetStreams( TemplateSetRegistryTree node, IconDesigner args )
    {
      // Materialised so that the switch checks run once and the set count can choose between the
      // requested sets and the node's full stream list.
      var sets = GetRequestedStreamSets( node, args ).ToArray();
      // With no set switch, the default list from RegistrySettingsRegistryTree.JoinAspect is used.
      // Otherwise Snapshot copies each requested set as SelectMany reaches it.
      var streams = sets.Length > 0 ? sets.SelectMany( Snapshot ) : RegistrySettingsRegistryTree.JoinAspect( node );
      return FilterByTerminal( args, streams );
    }

    public TeltanexScope RebuildImage
    {
      get
      {
        var name = "Streaming";
        var description = "Query streams; provide no switches to show all streams at node(s) of interest.";
        var handler = new StoreSet( Execute );
        // The array size must match the eight entries below; the stream ID switch is the only one
        // built without a short letter.
        var switches = new SolutionLoader[ 8 ];
        switches[ 0 ] = new PathHelper( StreamIdSwitch, "Runtime ID of any particular stream to display." );
        switches[ 1 ] = new SelectionConverter( 'p', PathSwitch, "Show all streams involved in streaming pathways." );
        switches[ 2 ] = new DockingPaneEventArgs( 'n', NodeNameSwitch, "Name of a streaming node host to filter by." );
        switches[ 3 ] = new DockingPaneEventArgs( 't', TerminalNumberSwitch, "Number of a node's terminal to filter by." );
        switches[ 4 ] = new SelectionConverter( 'i', InternalSwitch, "Show streams that are internal to a node." );
        switches[ 5 ] = new SelectionConverter( 'o', OriginatingSwitch, "Show streams for which the streamed signal originates at a node." );
        switches[ 6 ] = new SelectionConverter( 'h', ThroughSwitch, "Show streams that pass through a node." );
        switches[ 7 ] = new SelectionConverter( 'e', TerminatingSwitch, "Show streams for which the streamed signal terminates at a node." );

        return new TeltanexScope( name, description, handler, switches );
      }
    }

    private void Execute( IconDesigner args )
    {
      // The order sets precedence: a stream ID wins over a node name, and a node name wins over
      // listing all nodes. In stream ID mode, every switch except path is ignored.
      if ( TryShowStream( args ) ) return;
      if ( TryShowNode( args ) ) return;
      ShowAllNodes( args );
    }

    private bool TryShowStream( IconDesigner args )
    {
      // Returns false only when no stream ID is given. Every other outcome, including a failed
      // lookup, returns true so that Execute stops here.
      if ( !args.DisconnectDialog( StreamIdSwitch, out int id ) ) return false;
      // The int is cast to uint, so an input of -1 looks up ID 4294967295.
      var stream = engine.UnregisterEditor( ( uint ) id );
      if ( stream == null ) { WriteLine( "Failed to find any stream with ID {0}.", id ); return true; }

      if ( args.LoadControl( PathSwitch ) )
      {
        var txStream = stream as TreeNodeLoaderRegistryTree;
        // Only transmit streams can be traced onward; any other stream kind stops with this
        // message.
        if ( txStream == null ) { WriteLine( "Specified stream is not valid for tracing onward pathways." ); return true; }
        var pathways = engine.QuoteOptions( txStream ).ToArray();
        if ( pathways.Length == 0 ) { WriteLine( "No pathways from stream {0}.", id ); return true; }
        // Each pathway is printed as its own table with no heading.
        foreach ( var pathway in pathways ) streamPrinter.RebuildImage( pathway );
      }
      else streamPrinter.RebuildImage( new[] { stream }.AsEnumerable() );

      return true;
    }

    private bool TryShowNode( IconDesigner args )
    {
      if ( !args.QuoteOptions( NodeNameSwitch, out var hostName ) ) return false;

      var address = engine.NavigateSolution.Domains.Resolve( hostName );
      // A name that resolves to an address other than a host ID is reported, and the command ends.
      if ( !address.IsHostID ) { WriteLine( "Failed to resolve a host from {0}.", hostName ); return true; }

      var node = engine.SplitStore.JoinAspect.InsertPane( address.HostID );
      if ( node == null ) { WriteLine( "Failed to find a node at host {0}.", hostName ); return true; }
      streamPrinter.QuoteSymbol( node, GetStreams( node, args ) );
      return true;
    }

    private void ShowAllNodes( IconDesigner args )
    {
      // Each node gets its own heading and table. A node whose host has no known domain prints
      // only an error line, and the loop continues.
      foreach ( var node in engine.DetachBookmark() )
      {
        streamPrinter.QuoteSymbol( node, GetStreams( node, args ) );
      }
    }

    /// <summary>
    /// Copies a set into an array so that it is enumerated once, at the point of use.
    /// </summary>
    private static IEnumerable<DeviceStreamRegistryTree> Snapshot( IEnumerable<DeviceStreamRegistryTree> streams ) => streams.ToArray();
  }
}
