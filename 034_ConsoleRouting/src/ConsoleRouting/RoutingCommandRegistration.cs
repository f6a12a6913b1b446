/*
 * Registers a "ConsoleRouting" command level with the Interp singleton and adds the LOCKDOWN
 * command beneath it, with all the work done in the constructor when composition creates this
 * bootstrap component.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace ConsoleRouting
{
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class RoutingCommandRegistration : ServerBootstrapComponent
    {
        #region Constructors

        private RoutingCommandRegistration()
        {
            const string cmdName = "ConsoleRouting";
            const string cmdDescr = "Commands related to ConsoleRouting.";
            var routingLevelCmd = new CmdLevel(cmdName, cmdDescr);

            // The level is added to the interpreter before LOCKDOWN is attached to it; the two
            // steps are separate calls.
            Singleton<Interp>.Instance.AddCmd(routingLevelCmd);

            // The LockdownCommand is built on the NetManager singleton, and its Command property
            // provides the Cmd that goes under this level.
            routingLevelCmd.AddCmd(new LockdownCommand(NetManager.Instance).Command);
        }

        #endregion Constructors
    }
}
