/*
 * At server bootstrap, gathers every exported CommandBase into one static "DEVice" command level
 * and attaches that level to the interpreter level from IProvidesCmdLevel. All commands are added
 * before the level itself is attached.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.BulkIO.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.BulkIO
{
	[Export(typeof(IServerBootstrapComponent))]
	sealed class MefConfigurationLoader : IServerBootstrapComponent
	{
		private static readonly CmdLevel lineSet = new CmdLevel("DEVice", "Commands relating to bulk I/O devices.");

		[ImportingConstructor]
		private MefConfigurationLoader([Import] IProvidesCmdLevel providesCmdLevel, [ImportMany] IEnumerable<CommandBase> deviceCommands)
		{
			foreach (var deviceCommand in deviceCommands)
			{
				lineSet.AddCmd(deviceCommand.Cmd);
			}

			providesCmdLevel.CmdLevel.AddCmd(lineSet);
		}
	}
}
