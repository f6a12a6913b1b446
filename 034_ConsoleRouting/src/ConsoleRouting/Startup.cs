/*
 * At bootstrap, adds a ConsoleRouting command level to the shared interpreter and places the
 * LOCKDOWN command of a new LockdownControl under it.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.Streaming;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace ConsoleRouting
{
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class Startup : ServerBootstrapComponent
	{
		private Startup()
		{
			var crTopNode = new CmdLevel("ConsoleRouting", "Commands related to ConsoleRouting.");
			Singleton<Interp>.Instance.AddCmd(crTopNode);
			crTopNode.AddCmd(new LockdownControl(NetManager.Instance).Command);
		}
	}
}
