/*
 * At server startup, collects every exported CommandBase (including CLEAR, FORCE and PARAM) into a
 * DEVice command level. It then attaches that level beneath the command level supplied by the bulk
 * I/O provider.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.CmdInterp;

namespace PRIRORA.BulkIO.Diagnostics
{
	[Export(typeof(IServerBootstrapComponent))]
	sealed class Initializer : ServerBootstrapComponent
    {
		/// <summary>
		/// The level is static, so it is shared by every Initializer instance.
		/// </summary>
		static readonly CmdLevel deviceCmdLevel = new CmdLevel("DEVice", "Commands relating to bulk I/O devices.");

        [ImportingConstructor]
        private Initializer([Import] IProvidesBulkIoCmdLevel bulkIoCmdLevelProvider, [ImportMany] IEnumerable<CommandBase> commands)
        {
            // All commands are added before the level is attached to its parent.
            foreach (CommandBase command in commands)
            {
                deviceCmdLevel.AddCmd(command.Cmd);
            }
            bulkIoCmdLevelProvider.CmdLevel.AddCmd(deviceCmdLevel);
        }
    }
}
