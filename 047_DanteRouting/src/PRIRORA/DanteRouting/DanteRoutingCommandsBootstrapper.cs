/*
 * Builds a "DanteRouting" command level and registers it with the singleton command interpreter
 * once, in the static constructor. When composition supplies every exported ICommand, each
 * command's Cmd is added under that level.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteRouting.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

using Singleton = PRIRORA.UtilsLib.Singleton<PRIRORA.CmdInterp.Interp>;

namespace PRIRORA.DanteRouting
{
    [PartCreationPolicy(CreationPolicy.Shared), Export(typeof(IServerBootstrapComponent))]
    internal sealed class DanteRoutingCommandsBootstrapper : InitComponentImporter<ICommand>, IServerBootstrapComponent
    {
        static DanteRoutingCommandsBootstrapper()
        {
            // Static field initializers run before the static constructor body, so the command
            // level already exists here.
            Singleton.Instance.AddCmd(_danteRoutingCmdLevel);
        }

        protected override void HandleImportsSatisfied()
        {
            // The base call comes before the loop that reads Components.
            base.HandleImportsSatisfied();

            foreach (var component in Components)
                _danteRoutingCmdLevel.AddCmd(component.Cmd);
        }

        private static readonly CmdLevel _danteRoutingCmdLevel =
            new CmdLevel("DanteRouting", "Commands relating to types in the DanteRouting namespace.");
    }
}
