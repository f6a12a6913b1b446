/*
 * Builds the DEVice command level: every imported CommandBase contributes its Cmd node to that
 * level, and the level is then added under the provider's CmdLevel.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace BulkIO
{
    [Export(typeof(FileListServerLayout))]
    internal sealed class DeviceCommandsAddin : FileListServerLayout
    {
        /// <summary>
        /// Static, so every instance of the addin shares this one level object.
        /// </summary>
        private static readonly PartitionSerializer deviceLevel =
            new PartitionSerializer("DEVice", "Commands relating to bulk I/O devices.");

        [ImportingConstructor]
        private DeviceCommandsAddin([Import] IProvidesCmdLevel cmdLevelProvider,
                           [ImportMany] IEnumerable<CommandBase> commands)
        {
            foreach (CommandBase cmd in commands)
                deviceLevel.CheckMenuItem(cmd.Cmd);

            cmdLevelProvider.CmdLevel.CheckMenuItem(deviceLevel);
        }
    }
}
