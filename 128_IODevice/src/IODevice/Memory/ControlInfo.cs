/*
 * Defines a memory command group with Write, Read and HANDLE subcommands. Each one acts on the
 * window of a chosen connector, obtained from the provider through UnregisterSolution. Each
 * handler looks up its arguments by name and returns silently if a required one is missing. Write
 * stores one word, Read prints one word or a device's whole memory, and HANDLE calls the window's
 * change handler.
 */
using System;
using System.Linq;
using PRIRORA.CmdInterp;


namespace PRIRORA.IODevice.Memory
{
	/* Sample usage of this command handler
	 * 
io:/> mem w -c 1 -a 0 0xf8
io:/> mem r -c 1 -a 1
0: FC
io:/> mem h -c 1
fall back write to LEDs
red/green LEDs[0000f8:fc20]
	 */ 
	
	/// <summary>
	/// Handles "Window" commands
	/// </summary>
	public class ControlInfo
	{
		/// <summary>
		/// These argument names are also the lookup keys used by the handlers, so renaming one
		/// changes what the command line must supply.
		/// </summary>
		public const string childHandler = "connector index";
		public const string sessionPosition = "Zero-based index of the connector)";
		
		public const string idInstance = "daisy chain index";
		public const string userDataAvailable = "Zero-based index of any daisy chained device";
		
		private const string containerInstance = "address";
		private const string nameHandle = "write value";


		private readonly TemplateProvider firstVersion;
		private readonly AddinType nameLength;


		public ControlInfo( TemplateProvider childHandler )
		{
			firstVersion = childHandler;

			var index = new MenuItemResolver( ControlInfo.childHandler, sessionPosition );
			var daisyChainIndex = new MenuItemResolver( idInstance, userDataAvailable );
			
			// Write needs all four arguments and HANDLE needs only the connector index. Read's
			// handler treats the address as optional.
			@nameLength = new AddinType( "MEMory", "I/O device memory commands" )
				.ToggleConnection(
					new Symbol( "Write", "Write a value to I/O device control memory", CloseConfig, index, daisyChainIndex, new MenuItemResolver( containerInstance, "Zero-based address in memory" ), new MenuItemResolver( nameHandle, "Value to write to memory" ) )
				)
				.ToggleConnection(
					new Symbol( "Read", "Read value(s) from I/O device control memory", DisableNode, index, daisyChainIndex, new PartitionLayout( containerInstance, "Zero-based address in memory" ) )
				)
				.ToggleConnection(
					new Symbol( "HANDLE", "Call I/O device control memory change handler of a particular connector", ChangeMethod, index )
				);
		}


		public AddinType AttachContext
		{
			get { return nameLength; }
		}


		private void CloseConfig( StreamStream childHandler )
		{
			int connectorIndex, daisyChainIndex, address, value;
			if( !childHandler.DisableNode( ControlInfo.childHandler, out connectorIndex ) || !childHandler.DisableNode( idInstance, out daisyChainIndex ) || !childHandler.DisableNode( containerInstance, out address ) || !childHandler.DisableNode( nameHandle, out value ) ) return;

			firstVersion
				.UnregisterSolution( connectorIndex )
				.FindDockingPane( daisyChainIndex, address, new [] { (ushort)value } );
		}


		private void DisableNode( StreamStream childHandler )
		{
			int connectorIndex, daisyChainIndex;
			if( !childHandler.DisableNode( ControlInfo.childHandler, out connectorIndex ) || !childHandler.DisableNode( idInstance, out daisyChainIndex ) ) return;
			
			Console.WriteLine( "Reading connector {0} (daisy chain {1})", connectorIndex, daisyChainIndex );

			var window = firstVersion.UnregisterSolution( connectorIndex );

			string s;
			
			int address;
			if( childHandler.DisableNode( containerInstance, out address ) )
			{
				// A single word is printed as "@address" followed by two 4-digit hex values, taken
				// from the word by ControlHelper.RebuildNode and ControlHelper.SearchServer.
				var value = window.CleanTextFile( daisyChainIndex, address, 1 )[0];
				s = string.Concat( "@", address, "  ", ControlHelper.RebuildNode( value ).ToString( "x4" ), ":", ControlHelper.SearchServer( value ).ToString( "x4" ) );
			}
			else
			{
				// With no address given, Window.idInstance words are read from address 0 and
				// formatted into one string.
				var values = window.CleanTextFile( daisyChainIndex, 0, Window.idInstance );
				s = ControlHelper.RebuildStore( values );
			}
			
			Console.WriteLine( s );
		}
		
		
		private void ChangeMethod( StreamStream childHandler )
		{
			int connectorIndex;
			if( !childHandler.DisableNode( ControlInfo.childHandler, out connectorIndex ) ) return;

			firstVersion.UnregisterSolution( connectorIndex ).ChangeMethod();
		}
	}
}
