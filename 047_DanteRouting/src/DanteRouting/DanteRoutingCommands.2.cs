/*
 * A static constructor creates one "DanteRouting" command level and adds it to the shared
 * interpreter, once for the type. Once MEF has satisfied its imports, the Cmd of each imported
 * ICommand is added under that level.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	/// Registers the DanteRouting diagnostic commands with the command interpreter.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	sealed class DanteRoutingCommands : InitComponentImporter<ICommand>
	{
		private static readonly CmdLevel cmdLevel;

		static DanteRoutingCommands()
		{
			cmdLevel = new CmdLevel("DanteRouting", "Commands relating to types in the DanteRouting namespace.");
			Singleton<Interp>.Instance.AddCmd(cmdLevel);
		}

		protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();
			// Cmd is read once per component here, so a getter that builds a new Cmd on each
			// access, as RoutablesCommand's does, is evaluated only at registration.
			foreach (var item in Components)
				cmdLevel.AddCmd(item.Cmd);
		}
	}
}
