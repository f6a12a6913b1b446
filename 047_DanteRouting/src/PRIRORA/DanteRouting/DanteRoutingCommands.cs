/*
 * Collects the imported ICommand parts and files each one's Cmd under one DanteRouting command
 * level. The static constructor creates that level and registers it with the shared interpreter
 * before any instance exists.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.UtilsLib.Threading;

namespace PRIRORA.DanteRouting
{
	/// <summary>
	///     Commands are imported and added to a CmdLevel for the DanteRouting namespace.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class DanteRoutingCommands : InitComponentImporter<ICommand>, IServerBootstrapComponent
	{
		[ImportingConstructor]
		private DanteRoutingCommands()
		{
			this.TraceConstruction();
		}

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();
			foreach (ICommand command in this.Components)
			{
				danteRoutingLevel.AddCmd(command.Cmd);
			}
		}

		/// <summary>
		/// Runs once, before the first instance is built, so the level is already attached to the
		/// interpreter when HandleImportsSatisfied adds commands to it.
		/// </summary>
		static DanteRoutingCommands()
		{
			danteRoutingLevel = new CmdLevel("DanteRouting", "Commands relating to types in the DanteRouting namespace.");
			Singleton<Interp>.Instance.AddCmd(danteRoutingLevel);
		}

		private static readonly CmdLevel danteRoutingLevel;
	}
}
