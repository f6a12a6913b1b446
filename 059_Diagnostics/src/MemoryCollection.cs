/*
 * Exposes a "Write" command with an optional file path argument. The command asks ProcessUtil to
 * write its global settings to a configuration file and reports success or failure on the console.
 */
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics.Reflection;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	sealed class MemoryCollection
	{
		private const string FILE_PATH_ARGUMENT = "filePath";

		/// <summary>
		/// A new Cmd is built each time this property is read.
		/// </summary>
		public CmdBase WriteCommand { get { return new Cmd( "Write", string.Format( "Writes configurable properties of {0}", typeof(ProcessUtil) ), this.WriteSettings, new OptionalArgument( FILE_PATH_ARGUMENT, "Optional path of the file to write to; omit to create/overwrite the standard config file." ) ); } }

        private void WriteSettings(UserArgumentValues args)
        {
			string filePath;
			// A missing argument leaves filePath null, and the message below then reports the
			// standard location.
			if ( !args.GetValueForArgument( FILE_PATH_ARGUMENT, out filePath ) )
				filePath = null;

            if (ProcessUtil.WriteGlobalSettingsToConfigurationFile(filePath))
                System.Console.WriteLine("Successfully wrote global settings to file at {0}.", (filePath ?? "standard location"));
            else
                System.Console.WriteLine("ERROR: failed to write global settings to file.");
        }
	}
}
