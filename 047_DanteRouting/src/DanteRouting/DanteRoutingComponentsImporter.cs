/*
 * Creates a "DanteRouting" command level and registers it with the shared interpreter when the
 * type is first used. Once composition has supplied the exported ICommand parts, it adds each
 * one's Cmd to that level. Because the part is shared, it is created once per container.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteRouting
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IServerBootstrapComponent))]
	internal sealed class DanteRoutingComponentsImporter
		: InitComponentImporter<ICommand>,
		  IServerBootstrapComponent
	{
		public void TraceConstruction()
		{
		    this.TraceConstructionExtension();
		}

        private static readonly CmdLevel commandLevel;
        /// <summary>
        /// The static constructor runs before the first instance exists, so the level is already
        /// registered with the interpreter when HandleImportsSatisfied adds commands to it.
        /// </summary>
        static DanteRoutingComponentsImporter()
        {
            commandLevel = new CmdLevel("DanteRouting", "Commands relating to types in the DanteRouting namespace.");
            Singleton<Interp>.Instance.AddCmd(commandLevel);
        }

		[ImportingConstructor]
		private DanteRoutingComponentsImporter()
		{
			TraceConstruction();
		}

		protected override void HandleImportsSatisfied()
		{
			base.HandleImportsSatisfied();

            foreach (ICommand command in Components)
			{
			    commandLevel.AddCmd(command.Cmd);
			}
		}
	}
}
