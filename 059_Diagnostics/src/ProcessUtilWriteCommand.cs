/*
 * Exposes a Write command that saves ProcessUtil's configurable settings to a file and prints
 * whether it worked; the file path argument is optional.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using ProcessUtil = PRIRORA.UtilsLib.ProcessUtil;
namespace PRIRORA.Diagnostics
{
    internal sealed class ProcessUtilWriteCommand
    {
        private const string FilePath = "filePath";
        public ProcessUtilWriteCommand() {  }
        /// <summary>
        /// A new Cmd is built on each read of this property.
        /// </summary>
        public CmdBase Write => new Cmd("Write",
                $"Writes configurable properties of {typeof(ProcessUtil)}",
                HandleWrite,
                new OptionalArgument(FilePath,
                    "Optional path of the file to write to; omit to create/overwrite the standard config file."));
        private static void HandleWrite(UserArgumentValues args)
        {
            // Without a filePath argument a null path is passed, which the command's help text
            // ties to the standard config file.
            if (!args.GetValueForArgument(FilePath, out string path))
                path = null;
            if (ProcessUtil.WriteGlobalSettingsToConfigurationFile(path))
                System.Console.WriteLine($"Successfully wrote global settings to file at {path ?? "standard location"}.");
            else
                System.Console.WriteLine("ERROR: failed to write global settings to file.");
        }
    }
}
