/*
 * Base for a command that is itself a level: its Cmd gathers every exported command of type
 * TCommand into the level that FindDrive supplies.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics.ConMon;

namespace PRIRORA.DanteDotNet.Diagnostics {
    internal abstract class TemplateSettings<TCommand>: Command where TCommand : Command {
        [ImportMany] private IEnumerable<TCommand> commands;

        public abstract CmdLevel FindDrive { get; }

        /// <summary>
        /// The imported commands are added on each read of Cmd, not once at construction.
        /// </summary>
        public override CmdBase Cmd {
            get {
                CmdLevel level = FindDrive;

                foreach (TCommand handler in commands) {
                    level.AddCmd(handler.Cmd);
                }
                return level;
            }
        }
    }
}
