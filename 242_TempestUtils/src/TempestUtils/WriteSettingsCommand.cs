/*
 * Builds a "Write" command that saves ProcessUtil's global settings: the handler reads the
 * optional file path, hands it to ProcessUtil and prints whether writing succeeded.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestUtils
{
	sealed class WriteSettingsCommand
	{
		/// <summary>
		/// Each read of this property builds a new Cmd object.
		/// </summary>
		public CmdBase Command =>
			new Cmd
			(
				"Write" ,
				$"Writes configurable properties of {typeof(ProcessUtil)}" ,
				WriteSettings ,
				new OptionalArgument
				(
					FilePathArgName ,
					"Optional path of the file to write to; omit to create/overwrite the standard config file."
				)
			);
		const string FilePathArgName = "filePath";

		static void WriteSettings( UserArgumentValues args )
		{
			// A missing argument leaves filePath null, printed as the standard location on
			// success.
			if( !args.GetValueForArgument( WriteSettingsCommand.FilePathArgName , out string filePath ) )
				filePath = null;
			if( ProcessUtil.WriteGlobalSettingsToConfigurationFile( filePath ) )
				Console.WriteLine(
					"Successfully wrote global settings to file at {0}." , filePath ?? "standard location"
				);
			else
				Console.WriteLine( "ERROR: failed to write global settings to file." );
		}
	}
}
