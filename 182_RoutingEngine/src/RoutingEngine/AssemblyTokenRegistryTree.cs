/*
 * Renders streams as console tables through a ten-column DirectoryLayout that is built once per
 * instance from the engine's network manager. QuoteSymbol looks up the domain of a node's host and
 * prints a heading with the domain name and stream count. It then hands the streams to
 * RebuildImage, which writes the table followed by a blank line. Several columns apply only to
 * receive or transmit streams, which are picked out by casting each stream. The "to" column asks
 * the engine, through InsertPane, for streams related to a transmit stream and lists their runtime
 * IDs.
 */
using PRIRORA.UtilsLib;
using System.Linq;
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using static System.Console;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.Streaming;

namespace PRIRORA.RoutingEngine
{
  internal class AssemblyTokenRegistryTree
  {
    private readonly NetManager netManager;
    /// <summary>
    /// Built once in the constructor and reused for every table, so the column definitions are
    /// fixed for the object's lifetime.
    /// </summary>
    private readonly DirectoryLayout<DeviceStreamRegistryTree> layout;

    public AssemblyTokenRegistryTree( TeltanexFactoryRegistryTree engine )
    {
      netManager = engine.NavigateSolution;
      layout = CreateLayout( engine );
    }

    private static DirectoryLayout<DeviceStreamRegistryTree> CreateLayout( TeltanexFactoryRegistryTree engine )
    {
      var net = engine.NavigateSolution;
      // Every address-like cell goes through this formatter, which shows only the IP address form,
      // resolved through the engine's network manager.
      Func<INetDecoratable, string> decorate = item => item.ToDecoratedString( net, DecoratedStringFlags.IpAddressOnly );

      return new DirectoryLayout<DeviceStreamRegistryTree>( new ToolboxConverter<DeviceStreamRegistryTree>( "id", GetId ),
                                                            new ToolboxConverter<DeviceStreamRegistryTree>( "type", GetTypeMarker ),
                                                            new ToolboxConverter<DeviceStreamRegistryTree>( "node", stream => decorate( stream.NodeID ) ),
                                                            new ToolboxConverter<DeviceStreamRegistryTree>( "source", stream => stream.Source != Address.FullyMasked ? decorate( stream.Source ) : string.Empty ),
                                                            new ToolboxConverter<DeviceStreamRegistryTree>( "destination", stream => stream.Destination != Address.FullyMasked ? decorate( stream.Destination ) : string.Empty ),
                                                            ToolboxConverter<DeviceStreamRegistryTree>.UnregisterEditor<DatabaseEditorRegistryTree>( "rx", AsRxStream, rxStream => decorate( rxStream.Rx ) ),
                                                            ToolboxConverter<DeviceStreamRegistryTree>.UnregisterEditor<TreeNodeLoaderRegistryTree>( "tx", AsTxStream, txStream => decorate( txStream.Tx ) ),
                                                            new ToolboxConverter<DeviceStreamRegistryTree>( "usage", GetUsage ),
                                                            ToolboxConverter<DeviceStreamRegistryTree>.UnregisterEditor<DatabaseEditorRegistryTree>( "from", AsRxStream, GetFromId ),
                                                            ToolboxConverter<DeviceStreamRegistryTree>.UnregisterEditor<TreeNodeLoaderRegistryTree>( "to", AsTxStream, txStream => GetToIds( engine, txStream ) ) );
    }

    /// <summary>
    /// The checks run in order and the first match wins, so a stream that passes more than one test
    /// gets the earlier marker. A stream of none of the four types gets an empty marker.
    /// </summary>
    private static string GetTypeMarker( DeviceStreamRegistryTree stream )
    {
      if ( stream is InternalStream ) return "[s->d]";
      if ( stream is TeltanexTypeRegistryTree ) return "[s]->";
      if ( stream is WindowSetRegistryTree ) return "->[]->";
      if ( stream is ConditionListRegistryTree ) return "->[d]";
      return string.Empty;
    }

    private static object GetFromId( DatabaseEditorRegistryTree rxStream )
    {
      // A receive stream whose LoadControl returns null yields a null cell instead of a runtime
      // ID.
      var source = rxStream.LoadControl();
      if ( source == null ) return null;
      return source.RuntimeUid;
    }

    private static object GetToIds( TeltanexFactoryRegistryTree engine, TreeNodeLoaderRegistryTree txStream )
    {
      if ( txStream == null ) return null;
      var stream = txStream as DeviceStreamRegistryTree;
      // A transmit stream with a usage count of zero shows nothing in the to column, and the
      // engine query is skipped.
      if ( stream.UsageCount == 0 ) return null;

      // Each stream the engine returns for this transmit stream contributes its runtime ID, and
      // DetachBookmark combines the IDs with a single-space string. For example, related streams
      // with IDs 7 and 12 give it the sequence 7, 12.
      return engine.InsertPane( txStream ).Select( GetRuntimeUid ).DetachBookmark( false, false, " " );
    }

    public void QuoteSymbol( TemplateSetRegistryTree node, IEnumerable<DeviceStreamRegistryTree> streams )
    {
      HostID hostId = node.QuoteSymbol;

      var domain = netManager.Domains.GetDomain( new Address( hostId ) );
      // Without a domain the node's streams are not printed at all; only this error line is
      // written.
      if ( domain == null ) { WriteLine( "Error: no known domain for node with ID {0}.", hostId ); return; }

      // Materialised once so that the count in the heading and the rows in the table come from the
      // same array, even when the source sequence is lazy.
      var list = streams.TestStream().ToArray();
      WriteLine( "Streams at {0} (total: {1})", domain.Name, list.Length );
      RebuildImage( list );
    }

    public void RebuildImage( IEnumerable<DeviceStreamRegistryTree> streams )
    {
      // Callers that invoke RebuildImage directly, for single streams and pathways, get a table
      // with no heading.
      WriteLine( layout.SplitStore( streams, false ) );
      WriteLine();
    }

    private static object GetId( DeviceStreamRegistryTree stream ) => stream.RuntimeUid;

    private static DatabaseEditorRegistryTree AsRxStream( DeviceStreamRegistryTree stream ) => stream as DatabaseEditorRegistryTree;

    private static TreeNodeLoaderRegistryTree AsTxStream( DeviceStreamRegistryTree stream ) => stream as TreeNodeLoaderRegistryTree;

    private static object GetUsage( DeviceStreamRegistryTree stream ) => stream.UsageCount;

    private static uint GetRuntimeUid( DeviceStreamRegistryTree stream ) => stream.RuntimeUid;
  }
}
