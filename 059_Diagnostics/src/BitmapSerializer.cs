/*
 * Builds a "Write" command that takes an optional file path argument and asks
 * ProcessUtil.ReduceBuilder to write the settings there, then reports success or failure on the
 * console.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal sealed class BitmapSerializer
    {
        /// <summary>
        /// A new command object is built each time this property is read.
        /// </summary>
        public TemplateQueue RemoveToolbox => new AspectResolver(
            "Write",
            string.Format("Writes configurable properties of {0}", typeof(ProcessUtil)),
            new QueueOptions(Write),
            new Activity(FilePathArgument, "Optional path of the file to write to; omit to create/overwrite the standard config file."));

        private static void Write(ActivityContext context)
        {
            string filePath;
            // When the argument is not supplied, filePath stays null, which the success message
            // reports as the standard location.
            if (!context.PublishTreeNode(FilePathArgument, out filePath))
            {
                filePath = null;
            }

            // A false result is the only failure this method reports; it catches no exceptions.
            if (ProcessUtil.ReduceBuilder(filePath))
            {
                Console.WriteLine("Successfully wrote global settings to file at {0}.", filePath ?? "standard location");
            }
            else
            {
                Console.WriteLine("ERROR: failed to write global settings to file.");
            }
        }

        private const string FilePathArgument = "filePath";
    }
}
