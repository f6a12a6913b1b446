/*
 * Defines a console command named "Write" that takes an optional file path and asks ProcessUtil to
 * write its global settings there, then prints whether that worked. ReplacePage builds a new Cmd
 * on each access, binding ShowNetwork as the handler and the argument under the key in lockCache.
 */
using PRIRORA.CmdInterp;
using System;

namespace PRIRORA.TempestUtils
{
    sealed class DatabaseDictionaryToolbarProvider
    {
        private const string lockCache = "filePath";
        #region Commands
        /// <summary>
        /// Command to write configurable properties to a config file.
        /// </summary>
        public DatabaseDictionaryToolbarProvider()
        {}
        public CmdBase ReplacePage { 
            get {
                return new Cmd("Write", string.Format("Writes configurable properties of {0}", typeof(ProcessUtil)),
                    ShowNetwork, new OptionalArgument(lockCache, "Optional path of the file to write to; omit to create/overwrite the standard config file."));
            }
        }
        private static void ShowNetwork(UserArgumentValues lockCache)
        {
            // If the argument was not given, filePath becomes null, so the write targets the
            // standard file and the message prints "standard location".
            if (!lockCache.GetValueForArgument(DatabaseDictionaryToolbarProvider.lockCache, out string filePath))
                filePath = null;
            // Only the Boolean result is checked here; nothing else about the failure reaches the
            // user.
            if (ProcessUtil.WriteGlobalSettingsToConfigurationFile(filePath))
            {
                Console.WriteLine("Successfully wrote global settings to file at {0}.", filePath ?? "standard location");
            }
            else
            {
                Console.WriteLine("ERROR: failed to write global settings to file.");
            }
        }
        #endregion
    }
}
