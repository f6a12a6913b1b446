/*
 * Bootstraps the Dante diagnostics command tree. Composition creates this part, and its
 * constructor registers a "DANTE" level with the interpreter singleton. Once imports are
 * satisfied, every imported command adds itself to that level, so the level exists before any
 * command is attached.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ConditionHelper : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        private readonly CmdLevel danteLevel = new CmdLevel("DANTE", "Dante diagnostics.");
        [ImportingConstructor]
        public ConditionHelper()
        {
            TraceConstruction();

            Singleton<Interp>.Instance.AddCmd(danteLevel);
        }
        #region InitComponentImporter<ICommand>
        /// <summary>
        /// The base handler runs first, and then each component in Components is attached to the
        /// DANTE level.
        /// </summary>
        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();

            foreach (var comp in Components)
            {
                comp.AddToLevel(danteLevel);
            }
        }
        #endregion

        #region IServerBootstrapComponent
        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }
        #endregion
    }
}
