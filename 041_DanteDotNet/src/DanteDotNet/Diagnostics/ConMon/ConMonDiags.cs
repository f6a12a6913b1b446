namespace PRIRORA.DanteDotNet.Diagnostics.ConMon
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.ConMon;

    /// <summary>
    /// The conmon diags.
    /// </summary>
    [Export(typeof(ICommand))]
    internal class ConMonDiags : ICommand
    {
        /// <summary>
        /// The cmd level.
        /// </summary>
        private readonly CmdLevel cmdLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConMonDiags"/> class.
        /// </summary>
        /// <param name="cmds">
        /// The ConMon commands.
        /// </param>
        [ImportingConstructor]
        public ConMonDiags([ImportMany] IEnumerable<Command> cmds)
        {
            // The level is built once during construction, so commands composed later are not
            // included.
            this.cmdLevel = CreateCmdLevel(cmds);
        }

        /// <summary>
        /// The add to level.
        /// </summary>
        /// <param name="level">
        /// The level.
        /// </param>
        void ICommand.AddToLevel(CmdLevel level)
        {
            // Explicit interface implementation: this is callable only through ICommand, as the
            // dispatcher calls it.
            level.AddCmd(this.cmdLevel);
        }

        /// <summary>
        /// The create cmd level.
        /// </summary>
        /// <param name="cmds">
        /// The ConMon commands.
        /// </param>
        /// <returns>
        /// The <see cref="CmdLevel"/>.
        /// </returns>
        private static CmdLevel CreateCmdLevel(IEnumerable<Command> cmds)
        {
            // An empty import set still yields a "Conmon" level, just one with no commands.
            var cmdLevel = new CmdLevel("Conmon", "ConMon commands");
            foreach (var cmd in cmds)
            {
                cmdLevel.AddCmd(cmd.Cmd);
            }

            return cmdLevel;
        }
    }
}
