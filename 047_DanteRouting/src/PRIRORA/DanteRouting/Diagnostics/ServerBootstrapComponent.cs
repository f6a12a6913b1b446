/*
 * Collects every exported ICommand and registers it under a DanteRouting command level in the
 * singleton interpreter.
 */
using System.ComponentModel.Composition;

using PRIRORA.CmdInterp;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.RoutingEngine.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DanteRouting.Diagnostics
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ServerBootstrapComponent : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        private static readonly CmdLevel lineSet;

        /// <summary>
        /// The static constructor adds the level to the interpreter once per process, before any
        /// instance receives its imports.
        /// </summary>
        static ServerBootstrapComponent()
        {
            lineSet = new CmdLevel("DanteRouting", "Commands relating to types in the DanteRouting namespace.");
            Singleton<Interp>.Instance.AddCmd(lineSet);
        }

        protected override void HandleImportsSatisfied()
        {
            base.HandleImportsSatisfied();
            // The loop runs after the base handling, and each command's Cmd is read once and added
            // under the shared level.
            foreach (ICommand component in Components)
                lineSet.AddCmd(component.Cmd);
        }
    }
}
