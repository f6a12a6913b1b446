using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;

namespace ConsoleRouting
{
    /// <summary>
    /// Registers the ConsoleRouting console commands.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    sealed class DeviceTable : ServerBootstrapComponent
    {
        // Constructor must be only used through MEF.
        DeviceTable()
        {
            // The command level is added to the interpreter before the lockdown command is put
            // under it.
            var cmdLevel = new CmdLevel("ConsoleRouting", "Commands related to ConsoleRouting.");
            Singleton<Interp>.Instance.AddCmd(cmdLevel);
            // The command is built with the shared NetManager instance, the same one the other
            // components use.
            cmdLevel.AddCmd(new ConditionSettings(NetManager.Instance).ResolveOutline);
        }
    }
}
