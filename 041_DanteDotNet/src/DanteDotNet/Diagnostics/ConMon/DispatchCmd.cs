namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    /// <summary>
    /// The dispatch cmd.
    /// </summary>
    /// <typeparam name="TCmd">
    /// The cmd type.
    /// </typeparam>
    internal abstract class DispatchCmd<TCmd> : Command
        where TCmd : Command
    {
        /// <summary>
        /// The cmds.
        /// </summary>
        [ImportMany]
        private IEnumerable<TCmd> cmds;

        /// <summary>
        /// Gets the cmd.
        /// </summary>
        public override CmdBase Cmd
        {
            get
            {
                // A subclass supplies a fresh level; the sub-commands are added to it here, on
                // each read of Cmd.
                var cmdLevel = this.DetachComponent;
                foreach (var cmd in this.cmds)
                {
                    // Every imported TCmd is added; the order follows the import sequence.
                    cmdLevel.AddCmd(cmd.Cmd);
                }

                return cmdLevel;
            }
        }

        /// <summary>
        /// Gets the diag cmd level.
        /// </summary>
        public abstract CmdLevel DetachComponent { get; }
    }
}
