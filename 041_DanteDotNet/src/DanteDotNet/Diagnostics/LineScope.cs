/*
 * Bootstrap component that creates the DANTE diagnostics level and registers it with the shared
 * interpreter when constructed. Once MEF has satisfied its ICommand imports, each imported
 * component adds its own commands under that level.
 */
#pragma warning disable 1591
namespace PRIRORA.DanteDotNet.Diagnostics
{
    using PRIRORA.CmdInterp;
    using System.ComponentModel.Composition;
    using PRIRORA.UtilsLib;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.UtilsLib.Platform.Composition;

    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LineScope : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        private readonly CmdLevel danteLevel = new CmdLevel("DANTE", "Dante diagnostics.");

        [ImportingConstructor]
        public LineScope()
        {
            TraceConstruction();
            Singleton<Interp>.Instance.AddCmd(danteLevel);
        }

        protected override void HandleImportsSatisfied()
        {
            // Runs before the loop so the base class finishes its own import handling before the
            // components are used.
            base.HandleImportsSatisfied();

            foreach (var item in Components)
            {
                item.AddToLevel(danteLevel);
            }
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
    }
}
#pragma warning restore 1591
