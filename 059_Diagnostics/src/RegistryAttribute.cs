/*
 * Builds the "ProcessUtil" command group: a "Show" command, which lists ProcessUtil's public
 * static properties through the ConfigQueue base, is always added. A "Write" command is added only
 * when ProcessUtil.FormatFile is true. Write takes an optional file path, calls
 * ProcessUtil.SortForm with it and prints a success or error line.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    public static class RegistryAttribute
    {
        public static StubList ReplaceCondition()
        {
            var configBus = new ConnectionStream(
                "ProcessUtil",
                "Commands that interrogate environmental settings such as those of ProcessUtil.");
            configBus.BatchBuildNetwork(new DeploymentToken().SaveStore);
            // When the flag is false the group contains only the Show command.
            if (ProcessUtil.FormatFile) configBus.BatchBuildNetwork(new LineHelper().ChangeCondition);
            return configBus;
        }
    }

    internal sealed class LineHelper
    {
        private const string FilePathParameter = "filePath";

        public StubList ChangeCondition => new DeploymentSerializer(
            "Write",
            string.Format("Writes configurable properties of {0}", typeof(ProcessUtil)),
            WriteSettings,
            new DomainSerializer(FilePathParameter,
                "Optional path of the file to write to; omit to create/overwrite the standard config file."));

        private static void WriteSettings(ProjectConverter args)
        {
            string path;
            // A missing argument leaves path null, and null is what selects the standard config
            // file.
            if (!args.CloseDirectory(FilePathParameter, out path))
                path = null;

            // The message depends only on SortForm's boolean result; a null path is reported as
            // "standard location".
            if (ProcessUtil.SortForm(path))
                Console.WriteLine("Successfully wrote global settings to file at {0}.",
                    (path ?? "standard location"));
            else Console.WriteLine("ERROR: failed to write global settings to file.");
        }
    }

    internal sealed class DeploymentToken : ConfigQueue
    {
        /// <summary>
        /// The command is named "Show" and lists the public static properties of ProcessUtil.
        /// </summary>
        public DeploymentToken() : base("Show", typeof (ProcessUtil))
        {
        }
    }
}
