/*
 * Creates the DanteRouting command level and registers it with the interpreter in the static
 * constructor, before any instance exists. When composition has supplied the exported ICommand
 * parts, each part's Cmd is added under that level. Composition builds this shared bootstrap part
 * through its private importing constructor, which only traces construction.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteRouting
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DanteRoutingCommands : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        private static readonly CmdLevel commandLevel;

        static DanteRoutingCommands()
        {
            commandLevel = new CmdLevel("DanteRouting", "Commands relating to types in the DanteRouting namespace.");
            Singleton<Interp>.Instance.AddCmd(commandLevel);
        }

        #region construction and destruction

        [ImportingConstructor]
        private DanteRoutingCommands()
        {
            TraceConstruction();
        }

        #endregion

        #region IServerBootstrapComponent implementation

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        #endregion

        #region InitComponentImporter overrides

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            foreach (var component in Components)
            {
                // Each read of a part's Cmd can build a new object, as the TERMSLOT getter does,
                // so what is added is that freshly built command.
                commandLevel.AddCmd(component.Cmd);
            }
        }

        #endregion
    }
}
