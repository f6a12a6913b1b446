/*
 * Builds a "Write" command with one optional file path argument. Running it writes ProcessUtil's
 * global settings and prints either a success line or an error line. Each read of Command creates
 * a new Cmd.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	internal sealed class WriteSettingsCommand
	{
		private const string FilePathArgument = "filePath";

		public CmdBase Command
		{
			get
			{
				return new Cmd( "Write", string.Format( "Writes configurable properties of {0}", typeof( ProcessUtil ) ), Execute,
							   	new OptionalArgument( FilePathArgument, "Optional path of the file to write to; omit to create/overwrite the standard config file." )
							  );
			}
		}

		private static void Execute( UserArgumentValues args )
		{
			string filePath;
			// A missing argument becomes null, which is passed on as is; the success message then
			// reports "standard location".
			if( !args.GetValueForArgument( FilePathArgument, out filePath ) )
				filePath = null;

			if( ProcessUtil.WriteGlobalSettingsToConfigurationFile( filePath ) )
				Console.WriteLine( "Successfully wrote global settings to file at {0}.", filePath ?? "standard location" );
			else
				Console.WriteLine( "ERROR: failed to write global settings to file." );
		}
	}
}
