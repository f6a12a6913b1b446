/*
 * Builds a "Browsing" command level holding five browsing commands. The MEF export as ICommand
 * lets the host find this class and attach that whole level beneath one of its own levels.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    internal sealed class BrowsingCommands : ICommand
    {
        private readonly CmdLevel browsingLevel;

        public BrowsingCommands()
        {
            browsingLevel = new CmdLevel("Browsing", "Browsing commands");

            browsingLevel.AddCmd(new ContextStack().Cmd);
            browsingLevel.AddCmd(new DevicesCommand().Cmd);
            browsingLevel.AddCmd(new RediscoverCommand().Cmd);
            browsingLevel.AddCmd(new RestartCommand().Cmd);
            browsingLevel.AddCmd(new GroupTable().Cmd);
        }

        public void AddToLevel(CmdLevel level)
        {
            // The child level is built once in the constructor, so each call adds that same
            // instance.
            level.AddCmd(browsingLevel);
        }
    }
}
