/*
 * Collects every exported Dante command and hangs it under one "DanteRouting" command level in the
 * shared interpreter. The static constructor creates that level and registers it with the
 * interpreter singleton before any instance exists. The class is exported as a shared bootstrap
 * component, and once its imports of ICommand are satisfied it adds each command's Cmd to the
 * level.
 */
using System.ComponentModel.Composition;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;



namespace PRIRORA.DanteRouting
{
	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class DanteRoutingCommandRegistrar : InitComponentImporter<ICommand>, IServerBootstrapComponent
	{
		[ImportingConstructor]
		private DanteRoutingCommandRegistrar()
		{
			TraceConstruction();
		}



		static DanteRoutingCommandRegistrar()
		{
			commandLevel	 = new CmdLevel("DanteRouting", "Commands relating to types in the DanteRouting namespace.");
			Singleton<Interp>.Instance.AddCmd(commandLevel);
		}



		public void TraceConstruction()
		{
			this.TraceConstructionExtension();
		}
		
		
		
		protected override void HandleImportsSatisfied()
		{
			// Base handling runs before Components is read.
			base.HandleImportsSatisfied();
			
			foreach (ICommand c in base.Components)
			{
				// In RoutablesCommand the Cmd getter builds a new Cmd on every read, so the level
				// receives a fresh instance here.
				commandLevel.AddCmd(c.Cmd);
			}
		}
		
		
		
		private static readonly CmdLevel	commandLevel;
	}
}
