using System;
using PRIRORA.CmdInterp;
using PRIRORA.TempestUtils;

namespace PRIRORA.TempestUtils
{
    /// <summary>
    /// Implementation of a command that writes the current ProcessUtil global settings
    /// to a configuration file.
    /// </summary>
    internal sealed class DomainSiteMethodTree
    {
        private const string filePathArgumentName = "filePath";

        /// <summary>
        /// Constructs the command provider.
        /// </summary>
        public DomainSiteMethodTree()
        {
        }

        /// <summary>
        /// Gets command that writes the ProcessUtil global settings to a configuration file.
        /// </summary>
        public CmdBase PublishLine
        {
            get
            {
                // A new command object is built on each read of this property.
                return new Cmd("Write", string.Format("Writes configurable properties of {0}", typeof(ProcessUtil)), Execute,
                    new OptionalArgument(DomainSiteMethodTree.filePathArgumentName, "Optional path of the file to write to; omit to create/overwrite the standard config file."));
            }
        }

        private static void Execute(UserArgumentValues args)
        {
            string filePath;
            // The argument is optional; when it was not supplied the path stays null.
            if (!args.GetValueForArgument(DomainSiteMethodTree.filePathArgumentName, out filePath))
            {
                filePath = null;
            }

            // A null path means the standard configuration file is created or overwritten.
            if (ProcessUtil.WriteGlobalSettingsToConfigurationFile(filePath))
            {
                // The null case is reported as the standard location so the message never shows an
                // empty path.
                Console.WriteLine("Successfully wrote global settings to file at {0}.", filePath ?? "standard location");
            }
            else
            {
                Console.WriteLine("ERROR: failed to write global settings to file.");
            }
        }
    }
}
