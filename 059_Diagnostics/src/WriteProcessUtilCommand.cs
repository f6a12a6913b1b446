using System;
using PRIRORA.CmdInterp;
using PRIRORA.Diagnostics;
using PRIRORA.Diagnostics.Reflection;
using PRIRORA.UtilsLib;
using Console = System.Console;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Implements a command that writes the ProcessUtil settings to a configuration file.
    /// </summary>
    internal sealed class WriteProcessUtilCommand
    {
        /// <summary>For specifying filename</summary>
        private const string FilePathArgument = "filePath";

        /// <summary>Constructor.  Makes an object suitable for passing to ParseUserCommands.</summary>
        public WriteProcessUtilCommand()
        {
        }

        /// <summary>
        /// Get command
        /// </summary>
        public CmdBase Command
        {
            get
            {
                // A new Cmd is built on every read of this property.
                return new Cmd("Write", string.Format("Writes configurable properties of {0}", typeof(ProcessUtil)), Write, new OptionalArgument(FilePathArgument, "Optional path of the file to write to; omit to create/overwrite the standard config file."));
            }
        }

        /// <summary>
        /// The command
        /// </summary>
        /// <param name="args">User arguments</param>
        private static void Write(UserArgumentValues args)
        {
            string filePath;
            if (!args.GetValueForArgument(FilePathArgument, out filePath))
            {
                // null selects the standard configuration file location.
                filePath = null;
            }

            if (ProcessUtil.WriteGlobalSettingsToConfigurationFile(filePath))
            {
                Console.WriteLine("Successfully wrote global settings to file at {0}.", filePath ?? "standard location");
            }
            else
            {
                Console.WriteLine("ERROR: failed to write global settings to file.");
            }
        }
    }
}
