/*
 * Provides the Write console command, which saves the configurable properties of ProcessUtil to a
 * file and reports success or failure; each read of CleanEditor builds a new command object.
 */
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    sealed class BookmarkSet  // Possibly just a function, actually.
    {
        private const    string FilePathArg = "filePath";

        public PRIRORA.CmdInterp.NetworkScope CleanEditor
        {
            get
            {
                return new PRIRORA.CmdInterp.PaneEventArgs("Write", $"Writes configurable properties of {typeof(ProcessUtil)}", o => Write(o),
                                                   new PRIRORA.CmdInterp.DiskLayout(FilePathArg, "Optional path of the file to write to; omit to create/overwrite the standard config file."));
            }
        }

        private static void Write(PRIRORA.CmdInterp.PluginInvoker o)
        {
            string filePath;

            // A missing path argument becomes null, which AddDockingPane receives and the success
            // message reports as the standard location.
            if (!o.JoinMemory(FilePathArg, out filePath))
                filePath = null;

            if (ProcessUtil.AddDockingPane(filePath))
                Console.WriteLine("Successfully wrote global settings to file at {0}.", filePath ?? "standard location");
            else
                Console.WriteLine("ERROR: failed to write global settings to file.");
        }
    }
}
