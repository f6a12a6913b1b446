/*
 * Gathers every exported Command into one Conmon command level and attaches that level beneath
 * whatever level the interpreter passes in.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics {
    [Export(typeof (ICommand))]
    internal class ConMonCommandLevel: ICommand {
        private readonly CmdLevel commandLevel;

        [ImportingConstructor]
        public ConMonCommandLevel([ImportMany] IEnumerable<Command> commands) {
            // The sublevel is built once, here in the constructor, and AddToLevel attaches that
            // same object each time it is called.
            commandLevel = BuildLevel(commands);
        }

        private static CmdLevel BuildLevel(IEnumerable<Command> commands) {
            var level = new CmdLevel("Conmon", "ConMon commands");

            foreach (Command command in commands) {
                level.AddCmd(command.Cmd);
            }

            return level;
        }

        void ICommand.AddToLevel(CmdLevel level) {
            level.AddCmd(commandLevel);
        }
    }
}
