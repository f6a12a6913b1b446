/*
 * Collects every MEF-exported ConMon command into one "Conmon" command level, which is built once
 * in the importing constructor. The class exposes it as an ICommand that attaches that level
 * beneath a parent level.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics
{

    [Export(typeof(ICommand))]
    internal class ConMonCommands : ICommand
    {
        private readonly CmdLevel level;

        [ImportingConstructor]
        public ConMonCommands([ImportMany]IEnumerable<PRIRORA.DanteDotNet.Diagnostics.ConMon.Command> commands)
        {
            level = CreateLevel(commands);
        }

        private static CmdLevel CreateLevel(IEnumerable<PRIRORA.DanteDotNet.Diagnostics.ConMon.Command> commands)
        {
            var level = new CmdLevel("Conmon", "ConMon commands");

            foreach (var command in commands)
            {
                level.AddCmd(command.Cmd);
            }
            return level;
        }

        /// <summary>
        /// The level built at construction is passed on every call, so the child commands are never
        /// read again after the constructor runs.
        /// </summary>
        void ICommand.AddToLevel(CmdLevel parentLevel)
        {
            parentLevel.AddCmd(level);
        }
    }
}
