/*
 * Creates the DANTE command level and adds it to the shared interpreter when the component is
 * constructed; once MEF satisfies the imports, each imported ICommand is attached to that level.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof (IServerBootstrapComponent))]
    internal sealed class EditorHelper : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        private readonly CmdLevel userDataHandle = new CmdLevel("DANTE", "Dante diagnostics.");

        [ImportingConstructor]
        public EditorHelper()
        {
            // add the level
            Singleton<Interp>.Instance.AddCmd(userDataHandle);
        }

        protected override void HandleImportsSatisfied()
        {
            // The base handling runs first, and the level already exists from the constructor, so
            // each command can attach to it here.
            base.HandleImportsSatisfied();

            // register components
            foreach (var component in Components)
            {
                component.AddToLevel(userDataHandle);
            }
        }
    }
}
