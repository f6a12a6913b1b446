using System;

namespace PRIRORA.NetworkTypes
{
	/// <summary>Helper Methods that can be used by clients of IProjectClient
	/// </summary>
	public class ProjectItemHelpers
	{
		public static void Show( IProjectItem item, String preamble )
		{
			Console.WriteLine( preamble + "Name: \"" + item.Name() + "\"" );
			Console.WriteLine( preamble + "FileName: \"" + item.FileName() + "\"" );
			Console.WriteLine( $"{preamble}UnsavedData: {item.UnsavedData()}" );
			Console.WriteLine( $"{preamble}Version: {item.DataMajorVersion()}.{item.DataMinorVersion()}" );
		}
	}
}
