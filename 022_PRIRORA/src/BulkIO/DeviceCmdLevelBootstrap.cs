/*
 * Builds the DEVice command level at composition time: each exported CommandBase contributes its
 * Cmd to the level, which is then attached under the bulk I/O level supplied by the imported
 * provider.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Platform.Composition;

namespace BulkIO
{
	[Export(typeof (IServerBootstrapComponent))]
    internal sealed class DeviceCmdLevelBootstrap : ServerBootstrapComponent
	{
		private static readonly CmdLevel DeviceCmdLevel = new CmdLevel("DEVice", "Commands relating to bulk I/O devices.");
		[ImportingConstructor]
		private DeviceCmdLevelBootstrap([Import] IProvidesBulkIoCmdLevel cmdLevelProvider, [ImportMany] IEnumerable<CommandBase> commands)
		{
			foreach (CommandBase command in commands)
			{
				DeviceCmdLevel.AddCmd(command.Cmd);
			}
			cmdLevelProvider.CmdLevel.AddCmd(DeviceCmdLevel);
		}
	}
}
