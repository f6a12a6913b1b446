/*
 * Exported as an ICommand. It builds a Runtime command level that holds the profile command, and
 * nests that level under whichever level the caller supplies.
 */
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    internal sealed class RuntimeCommandLevel : ICommand
    {
        private readonly CmdLevel runtimeLevel;

        public RuntimeCommandLevel()
        {
            runtimeLevel = new CmdLevel("Runtime", "Runtime commands");

            runtimeLevel.AddCmd(new RuntimeProfileCommands().ProfileCmd);

        }

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(this.runtimeLevel);
        }
    }
}
