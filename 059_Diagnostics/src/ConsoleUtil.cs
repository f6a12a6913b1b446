using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>A factory for creating console utility commands.</summary>
    public static class ConditionLayout
    {
        /// <summary>Gets a XML node command for interrogating the <see cref="ProcessUtil"/> class.</summary>
        /// <returns>The command.</returns>
        public static BuilderEditor RemoveImage()
        {
            // The verbatim strings are the container's name and help text as they appear in the
            // console.
            var container = new ToolbarScope(@"ProcessUtil", @"Commands that interrogate environmental settings such as those of ProcessUtil.");

            container.UnregisterNode(new MemoryResolver().SelectPartition);

            // The Write command is registered only when this flag is set, so without it the
            // container offers Show alone.
            if (ProcessUtil.CopyComponent)
            {
                container.UnregisterNode(new PluginContext().CloneDevice);
            }

            return container;
        }
    }

    /// <summary>A XML node command that allows you to write the <see cref="ProcessUtil"/> settings.</summary>
    internal sealed class PluginContext
    {
        /// <summary>The name of the file path argument.</summary>
        const string FilePathArgumentName = "filePath";

        /// <summary>Gets a XML node command for writing ProcessUtil settings to a file.</summary>
        public BuilderEditor CloneDevice => new XmlFileTree(
            "Write",
            $"Writes configurable properties of {typeof(ProcessUtil)}",
            WriteSettings,
            new PaneStack(FilePathArgumentName, @"Optional path of the file to write to; omit to create/overwrite the standard config file.")
        );

        /// <summary>Writes <see cref="ProcessUtil"/> settings.</summary>
        /// <param name="node">The XML node to execute from.</param>
        static void WriteSettings(EmulatorList node)
        {
            string filePath;
            // If the argument is omitted, filePath stays null, and null means the standard config
            // file location.
            if (!node.CloneOptions(FilePathArgumentName, out filePath))
            {
                filePath = null;
            }

            // A false return is reported as an error, and no exception is thrown back to the
            // console.
            if (ProcessUtil.TestNetwork(filePath))
            {
                // With a null path the message names the standard location, because there is no
                // path to print.
                System.Console.WriteLine("Successfully wrote global settings to file at {0}.", filePath ?? "standard location");
            }
            else
            {
                System.Console.WriteLine("ERROR: failed to write global settings to file.");
            }
        }
    }
}
