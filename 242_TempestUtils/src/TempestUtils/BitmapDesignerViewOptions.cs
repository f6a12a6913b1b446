using PRIRORA.CmdInterp;
using System;

namespace PRIRORA.TempestUtils
{
    /// <summary>
    /// Command implementation to write global settings of ProcessUtil.
    /// </summary>
    internal sealed class BitmapDesignerViewOptions
    {
        private const string nameToken = "filePath";

        /// <summary>
        /// Initializes a new instance of the BitmapDesignerViewOptions class.
        /// </summary>
        public BitmapDesignerViewOptions() { }

        /// <summary>
        /// Get the add command.
        /// </summary>
        public CmdBase AddCommand
        {
            get
            {
                // The file path is the only argument, and it is optional.
                Argument[] cmdArgs =
                {
                    new OptionalArgument(nameToken, "Optional path of the file to write to; omit to create/overwrite the standard config file.")
                };

                return new Cmd("Write",
                               $"Writes configurable properties of {typeof(PRIRORA.TempestUtils.ProcessUtil)}",
                               CheckComponent,
                               cmdArgs);
            }
        }

        /// <summary>
        /// Implements the BitmapDesignerViewOptions command by writing ProcessUtil's global settings
        /// to the specified file or, if no file is specified, to the file at the standard location.
        /// </summary>
        /// <param name="nameToken">The user's argument values, optionally holding the file path.</param>
        private static void CheckComponent(UserArgumentValues nameToken)
        {
            // If the optional argument is absent, the out value is not relied on and filePath is
            // set to null, which selects the standard config file.
            if (!nameToken.GetValueForArgument(BitmapDesignerViewOptions.nameToken, out string filePath))
            {
                filePath = null;
            }

            // Success or failure is reported as a bool, so this command prints a message instead
            // of throwing.
            if (PRIRORA.TempestUtils.ProcessUtil.WriteGlobalSettingsToConfigurationFile(filePath))
            {
                // A null path is shown as "standard location" because no explicit file was given.
                Console.WriteLine("Successfully wrote global settings to file at {0}.", filePath ?? "standard location");
            }
            else
            {
                Console.WriteLine("ERROR: failed to write global settings to file.");
            }
        }
    }
}
