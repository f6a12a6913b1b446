/*
 * Runs once when the composition container builds it. It takes every exported console command and
 * adds each one's command definition to the shared ConsoleRouting command level.
 */
using System.ComponentModel.Composition;
using System.Collections.Generic;

using PRIRORA.ConsoleRouting.Diagnostics;
using PRIRORA.UtilsLib.Composition;

namespace ConsoleRouting
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class DiagnosticCommandRegistration : IServerBootstrapComponent
	{
		[ImportingConstructor]
		private DiagnosticCommandRegistration(CmdLevelProvider cmdLevelProvider, [ImportMany] IEnumerable<ICommand> commands)
		{
			foreach (ICommand item in commands)
			{
				cmdLevelProvider.CmdLevel.AddCmd(item.Cmd);
			}
		}
	}
}
