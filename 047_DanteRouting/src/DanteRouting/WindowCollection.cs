/*
 * Shared bootstrap component that creates a "DanteRouting" command level in the interpreter. It
 * then places into that level the Cmd of every imported ICommand, such as TERMSLOT.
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
    internal sealed class WindowCollection : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        /// <summary>
        /// The static constructor runs before the first instance is created, so commandLevel is
        /// already registered with the interpreter when imports are filled in.
        /// </summary>
        static WindowCollection()
        {
            commandLevel = new CmdLevel("DanteRouting", "Commands relating to types in the DanteRouting namespace.");

            Singleton<Interp>.Instance.AddCmd(commandLevel);
        }

        [ImportingConstructor]
        private WindowCollection()
        {
            this.TraceConstruction();
        }

        public void TraceConstruction()
        {
            this.TraceConstructionExtension();
        }

        protected override void HandleImportsSatisfied()
        {
            // The base implementation is called first, before this code reads Components.
            base.HandleImportsSatisfied();

            foreach (var component in this.Components)
            {
                // Each Cmd read here may be a new object, as in AssistantList.
                commandLevel.AddCmd(component.Cmd);
            }
        }

        private static readonly CmdLevel commandLevel;
    }
}
