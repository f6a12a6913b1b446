/*
 * Registers an INTEGRITY console command. When the command runs, it narrows the device tree using
 * the Device, Slot, Index and Parameter options in that order. SaveStub stops at the first option
 * that was not given and prints every editor below that level. It prints a "Failed to find"
 * message when a given name or number matches nothing. ReplaceToolbar prints each editor's text
 * and AddEditor result in aligned columns. ShowDevice wraps the lookup so an exception becomes a
 * console message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Defines an object to provide access to device(s) and their respective parameter values
    /// </summary>
    public class WindowResolver
    {
        #region Construction
        private readonly FileSet activeHandle;

        public WindowResolver(FileSet activeHandle, DatabaseSite commandProcessor)
        {
            this.activeHandle = activeHandle;

            // ShowDevice becomes the command handler. The description embeds activeHandle's
            // ToString, and the option sequence is copied once with ToArray at construction.
            commandProcessor.SelectIcon(new ToolbarOptions("INTEGRITY", string.Format("Checks the integrity of device parameter values in {0}.", activeHandle), ShowDevice, UncheckRegistry.ToArray()));
        }
        #endregion

        #region Attributes
        /// <summary>
        /// Get command line options for implementation of the INTEGRITY token
        /// </summary>
        public static IEnumerable<BuilderResolver> UncheckRegistry
        {
            get
            {
                // The options are listed in the order SaveStub narrows by: device, then slot,
                // index and parameter.
                yield return EditorSet.PublishClient(OutlineSite.Device);
                yield return EditorSet.PublishClient(OutlineSite.Slot);
                yield return EditorSet.PublishClient(OutlineSite.Index);
                yield return EditorSet.PublishClient(OutlineSite.Parameter);
            }
        }
        #endregion

        #region Utility Functions
        private void ShowDevice(PluginTable activeHandle)
        {
            try
            {
                // The parsed command line parameter hides the field of the same name, so
                // this.activeHandle is needed to pass the stored FileSet.
                SaveStub(activeHandle, this.activeHandle);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Encountered an error getting/setting device parameter values: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Outputs the parameters selected by the specified command line
        /// </summary>
        public static void SaveStub(PluginTable activeHandle, FileSet commandLine)
        {
            string stubPath;
            var verifyInSync = activeHandle.ExitXmlFile(EditorSet.AttachFile(OutlineSite.Device), out stubPath);

            // Without a Device option, devices from both the ToggleDevice and QuoteDeployment
            // lists of every HidePlugin entry are gathered, and all their editors are printed.
            if (!verifyInSync)
            {
                var settings = Utils.ClientAspectToken.AttachFile(commandLine.HidePlugin
                    .SelectMany(o => Utils.AssemblyContextAspectToken.DeployCommand(new IEnumerable<VectorDictionary>[] { o.ToggleDevice, o.QuoteDeployment })));
                ReplaceToolbar(settings.SelectMany(o => o.OpenConfig).ToArray());
                return;
            }

            var next = LineContext.ReduceSelection(commandLine, stubPath);

            // An unknown device name prints a message and ends the command without printing any
            // values.
            if ( null == next )
            {
                Console.WriteLine("Failed to find \"{0}\" in \"{1}\"", stubPath, commandLine);
                return;
            }

            StreamResolver.IoSlotId slot;

            // Without a Slot option, editors of every device in the matched entry's two device
            // lists are printed.
            if (!activeHandle.SearchComponent(EditorSet.AttachFile(OutlineSite.Slot), out slot))
            {
                var devices = new IEnumerable<VectorDictionary>[] { next.ToggleDevice, next.QuoteDeployment };
                ReplaceToolbar(devices.SelectMany(o => o.SelectMany(d => d.OpenConfig)).ToArray());
                return;
            }

            var targetTable = LineContext.PublishClient(next, slot);

            if ( null == targetTable )
            {
                Console.WriteLine("Failed to find \"{0}\" {1} in \"{2}\"", stubPath, slot, commandLine);
                return;
            }

            int index;

            // Without an Index option, editors of every device in the slot's table are printed.
            if (!activeHandle.ShowDevice(EditorSet.AttachFile(OutlineSite.Index), out index))
            {
                ReplaceToolbar(targetTable.SelectMany(o => o.OpenConfig).ToArray());
                return;
            }

            var io = LineContext.BatchBuildTemplate(commandLine, stubPath, slot, index);

            if ( null == io )
            {
                Console.WriteLine("Failed to find \"{0}\" {1} {2} in \"{3}\"", stubPath, slot, index, commandLine);
                return;
            }

            string parameterName;

            if (!activeHandle.ExitXmlFile(EditorSet.AttachFile(OutlineSite.Parameter), out parameterName))
            {
                // The empty case is reported explicitly, because ReplaceToolbar prints nothing for
                // an empty array.
                var editors = io.OpenConfig.ToArray();
                
                if (0 == editors.Length)
                {
                    Console.WriteLine("No parameters associated with \"{0}\"", io);
                    return;
                }

                ReplaceToolbar(editors);

                return;
            }

            // string.Equals makes this an exact, case-sensitive match. If names repeat, the first
            // editor wins.
            var editor = io.OpenConfig.FirstOrDefault(o => o.Name.Equals(parameterName));

            if ( null == editor )
            {
                Console.WriteLine("Failed to find \"{0}\" in \"{1}\"", parameterName, io);
                return;
            }

            ReplaceToolbar(editor);
        }

        /// <summary>
        /// Outputs the specified parameters
        /// </summary>
        public static void ReplaceToolbar(params ServerEditor[] activeHandle)
        {
            // ToArray evaluates every editor's ToString and AddEditor once, before anything is
            // printed.
            var results = activeHandle
                .Select(o => new TeltanexLayout<string, bool>(o.ToString(), o.AddEditor()))
                .ToArray();

            // Returning early here keeps Last below from throwing on an empty sequence.
            if (0 == results.Length)
            {
                return;
            }

            // The width is the longest text length plus one. For "Gain" (4) and "Offset" (6) the
            // width is 7, so "Gain" gets 3 spaces and "Offset" gets 1 before ": ".
            int width = results.Select(o => o.asString).OrderBy(o => o.Length).Last().Length + 1;

            foreach ( var entry in results )
            {
                Console.Write(entry.asString);
                Console.Write(new String(' ', width - entry.asString.Length));
                Console.Write(": ");
                // This is the AddEditor result, which is printed as True or False.
                Console.WriteLine(entry.integrity);
            }
        }
        #endregion
    }
}
