/*
 * Prints key/value pairs as a four-column console table in which host, port and slot come from the
 * key and assignee is the value itself. The host column shows the key's host ID in IP address
 * form, resolved through the network manager given to the constructor. The layout is built once
 * and reused by UnregisterEditor on every call.
 */
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using static System.Console;
using PRIRORA.CmdInterp;

namespace PRIRORA.RoutingEngine
{
  public sealed class RegistryLoaderRegistryTree<T0>
  {
    private readonly DirectoryLayout<KeyValuePair<ControlTokenRegistryTree, T0>> layout;

    public RegistryLoaderRegistryTree( NetManager netManager )
    {
      layout = new DirectoryLayout<KeyValuePair<ControlTokenRegistryTree, T0>>( new ToolboxConverter<KeyValuePair<ControlTokenRegistryTree, T0>>( "host", entry => entry.Key.ExtractFileAndTestStream.HostID.ToDecoratedString( netManager, DecoratedStringFlags.IpAddressOnly ) ), new ToolboxConverter<KeyValuePair<ControlTokenRegistryTree, T0>>( "port", GetPort ), new ToolboxConverter<KeyValuePair<ControlTokenRegistryTree, T0>>( "slot", GetSlot ), new ToolboxConverter<KeyValuePair<ControlTokenRegistryTree, T0>>( "assignee", GetAssignee ) );
    }

    public void UnregisterEditor( IEnumerable<KeyValuePair<ControlTokenRegistryTree, T0>> entries ) => WriteLine( layout.SplitStore( entries, false ) );

    private static object GetPort( KeyValuePair<ControlTokenRegistryTree, T0> entry ) => entry.Key.ExtractFileAndTestStream.Port;

    private static object GetSlot( KeyValuePair<ControlTokenRegistryTree, T0> entry ) => entry.Key.CloseNodeAndTestStream;

    /// <summary>
    /// The value of type T0 is returned unchanged as the cell object.
    /// </summary>
    private static object GetAssignee( KeyValuePair<ControlTokenRegistryTree, T0> entry ) => entry.Value;
  }
}
