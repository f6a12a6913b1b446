/*
 * Registers the console LOCKDOWN command during construction. It creates a "ConsoleRouting"
 * command level, adds that level to the shared interpreter, and places the command, built around
 * NetManager.Instance, beneath it.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Composition;

namespace ConsoleRouting
{
    /// <summary>
    /// Provides the "LOCKDOWN" command for the console.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class LockdownCommandBootstrapper : ServerBootstrapComponent
    {
        #region Constructors 
        
        private LockdownCommandBootstrapper()
        {
            CmdLevel cmdLevel = new CmdLevel("ConsoleRouting", "Commands related to ConsoleRouting.");
            Singleton<Interp>.Instance.AddCmd((CmdBase) cmdLevel);
            cmdLevel.AddCmd((CmdBase) new LockdownCommand(NetManager.Instance).Command);
        }
        
        #endregion Constructors
    }
}
