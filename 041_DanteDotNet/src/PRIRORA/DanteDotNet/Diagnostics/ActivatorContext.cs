/*
 * Registers a DANTE command level with the singleton interpreter and then attaches the imported
 * ICommand components to it. The constructor adds the level when composition creates this export.
 * Once imports are satisfied, each command in Components adds itself to that same level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ActivatorContext :
        InitComponentImporter<ICommand>,
        IServerBootstrapComponent
    {
        private readonly CmdLevel danteLevel =
            new CmdLevel("DANTE", "Dante diagnostics.");

        [ImportingConstructor]
        public ActivatorContext()
        {
            TraceConstruction();

            // The level is listed with the interpreter here, before any imports arrive, so
            // commands later join a level that is already registered.
            Singleton<Interp>.Instance.AddCmd(danteLevel);
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            foreach (ICommand component in Components) {
                component.AddToLevel(danteLevel);
            }
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
