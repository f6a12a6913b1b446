/*
 * As a bootstrap component export, its constructor creates the "ConsoleRouting" command level and
 * adds it to the shared Interp. It then puts the LOCKDOWN command, built against
 * NetManager.Instance, under that level.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace ConsoleRouting
{
    /// <summary>Module responsible for exporting the PRIRORA lockdown command set.</summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LockdownCommandModule : ServerBootstrapComponent
    {
        #region APPLICATION STARTUP METHODS

        private LockdownCommandModule()
        {
            CmdLevel cmdLevel = new CmdLevel("ConsoleRouting", "Commands related to ConsoleRouting.");

            Singleton<Interp>.Instance.AddCmd(cmdLevel);

            cmdLevel.AddCmd(new LockdownCommands(NetManager.Instance).Command);
        }

        #endregion
    }
}
