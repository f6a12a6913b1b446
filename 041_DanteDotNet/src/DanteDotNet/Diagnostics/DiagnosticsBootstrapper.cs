/*
 * Registers a command level with the shared command interpreter when constructed. Once the
 * composition container has supplied every exported diagnostic ICommand, it hands that level to
 * each one so the command can add its own entries beneath it.
 */
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;
using IServerBootstrapComponent = PRIRORA.UtilsLib.Platform.Composition.IServerBootstrapComponent;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    // Attaches all imported diagnostic commands to the DANTE command level.
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class DiagnosticsBootstrapper : InitComponentImporter<PRIRORA.DanteDotNet.Diagnostics.ICommand>, IServerBootstrapComponent
    {
        private readonly CmdLevel diagnosticsLevel =
          new CmdLevel("DANTE", "Dante diagnostics.");

        [ImportingConstructor]
        public DiagnosticsBootstrapper()
        {
            TraceConstruction();

            // The level is registered here in the constructor, so the commands that
            // HandleImportsSatisfied adds to it later appear under a level that is already
            // registered.
            Singleton<Interp>.Instance.AddCmd(diagnosticsLevel);
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var command in Components)
            {
                command.AddToLevel(diagnosticsLevel);
            }
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

    }
}
