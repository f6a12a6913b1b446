/*
 * Base for a ConMon command that nests other commands. MEF fills the commands field with every
 * export of TCommand. Each read of Cmd adds all of their Cmd values to the level returned by the
 * subclass's Level property and then returns that level.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal abstract class CommandGroup<TCommand> : ConMon.Command
        where TCommand : ConMon.Command
    {
        [ImportMany]
        private IEnumerable<TCommand> commands;

        public abstract CmdLevel Level { get; }

        protected CommandGroup()
        {
        }

        public override CmdBase Cmd
        {
            get
            {
                var level = Level;
                // This needs composition to have filled commands before the first read of Cmd.
                foreach (var command in commands)
                {
                    level.AddCmd(command.Cmd);
                }
                return level;
            }
        }
    }
}
