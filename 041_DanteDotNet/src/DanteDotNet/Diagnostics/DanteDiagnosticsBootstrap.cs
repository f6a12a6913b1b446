/*
 * Exported through MEF as a server bootstrap component. At construction it registers a top-level
 * DANTE command level with the shared interpreter. Once imports are satisfied, it lets each
 * imported command attach itself to that level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DanteDiagnosticsBootstrap : InitComponentImporter<ICommand>,
        IServerBootstrapComponent
    {
        // Top-level command level holding all Dante diagnostic commands
        private readonly CmdLevel danteLevel = new CmdLevel("DANTE", "Dante diagnostics.");

        [ImportingConstructor]
        public DanteDiagnosticsBootstrap()
        {
            TraceConstruction();
            Singleton<Interp>.Instance.AddCmd(this.danteLevel);

        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var cmd in Components)
            {
                // Each command decides what it adds under DANTE through AddToLevel, so it may add
                // a single command or a whole nested level.
                cmd.AddToLevel(danteLevel);
            }

        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
