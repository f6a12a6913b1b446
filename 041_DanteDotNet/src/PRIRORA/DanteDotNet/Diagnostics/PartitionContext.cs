/*
 * Exported as a bootstrap component, it creates the DANTE command level and registers it with the
 * shared interpreter. Once imports are satisfied, it attaches every imported command to that
 * level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib.Platform.Composition;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class PartitionContext : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        private readonly CmdLevel danteLevel = new CmdLevel("DANTE", "Dante diagnostics.");

        [ImportingConstructor]
        public PartitionContext()
        {
            TraceConstruction();
            Singleton<Interp>.Instance.AddCmd(danteLevel);
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (ICommand setting in Components)
            {
                // The level was already registered in the constructor, so each command joins a
                // level the interpreter already holds.
                setting.AddToLevel(danteLevel);
            }
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
