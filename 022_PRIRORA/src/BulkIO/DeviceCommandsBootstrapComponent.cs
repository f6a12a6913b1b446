/*
 * Builds the DEVice command level at composition time: each exported command is imported, its Cmd
 * is added to the level, and the level is then attached under the command level supplied by the
 * bulk I/O provider.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Platform.Composition;

namespace BulkIO
{
    /// <summary>
    /// Represents the <see cref="IServerBootstrapComponent"/> which provides
    /// device command levels for this assembly.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    sealed class DeviceCommandsBootstrapComponent: ServerBootstrapComponent
    {
        /// <summary>
        /// Static, so the level and the commands added to it are shared by every instance of this
        /// component.
        /// </summary>
        static readonly CmdLevel deviceCmdLevel = new CmdLevel("DEVice", "Commands relating to bulk I/O devices.");

        [ImportingConstructor]
        DeviceCommandsBootstrapComponent([Import] IProvidesBulkIoCmdLevel bulkIoCmdLevelProvider, [ImportMany] IEnumerable<CommandBase> commands)
        {
            foreach (var commandBase in commands)
            {
                deviceCmdLevel.AddCmd(commandBase.Cmd);
            }

            bulkIoCmdLevelProvider.CmdLevel.AddCmd(deviceCmdLevel);
        }
    }
}
