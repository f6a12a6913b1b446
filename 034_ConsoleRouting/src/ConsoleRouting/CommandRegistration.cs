/*
 * Registers a "ConsoleRouting" command level with the shared interpreter and attaches the LOCKDOWN
 * command beneath it. All of this happens in the constructor, when the composition container
 * creates this exported bootstrap component.
 */
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleRouting.Lockdown;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;

namespace ConsoleRouting
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class CommandRegistration
		: ServerBootstrapComponent
	{
		#region Construction

		private CommandRegistration()
		{
			var cmd = new CmdLevel("ConsoleRouting", "Commands related to ConsoleRouting.");

			Singleton<Interp>.Instance.AddCmd(cmd);

			var parent = new LockdownCommandFactory(NetManager.Instance);
			cmd.AddCmd(parent.Command);
		}
		#endregion
	}
}
