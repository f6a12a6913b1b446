/*
 * Registers a ConsoleRouting command level with the shared command interpreter when this bootstrap
 * component is built, and puts the LOCKDOWN command under it.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace PRIRORA.ConsoleRouting
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class ConsoleRoutingCommands : ServerBootstrapComponent
    {
        // The parameter control of routes: the routing client is made with the bootstrap.
        [Import(AllowDefault = true)]
        private IRoutingClient routingClient;

        private ConsoleRoutingCommands()
        {
            var lockdown = new CmdLevel("ConsoleRouting", "Commands related to ConsoleRouting.");

            Singleton<Interp>.Instance.AddCmd(lockdown);

            // The LockdownCommand instance is reachable only through the Cmd it returns, since
            // that Cmd's Execute delegate holds it.
            lockdown.AddCmd(new LockdownCommand(NetManager.Instance).Command);
        }
    }
}
