/*
 * Builds a "ConsoleRouting" command level when this bootstrap component is constructed, adds it to
 * the shared interpreter, and places the LOCKDOWN command beneath it.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace ConsoleRouting
{
	/// <summary>
	/// Registers domain management commands.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class ConsoleRoutingCommands : ServerBootstrapComponent
	{
		private ConsoleRoutingCommands()
		{
			CmdLevel cmdLevel = new CmdLevel("ConsoleRouting", "Commands related to ConsoleRouting.");
			Singleton<Interp>.Instance.AddCmd(cmdLevel);
			// The LockdownCommands object is bound to the NetManager singleton.
			cmdLevel.AddCmd(new LockdownCommands(NetManager.Instance).LockdownCommand);
		}
	}
}
