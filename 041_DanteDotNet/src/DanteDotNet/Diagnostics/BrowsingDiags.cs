namespace PRIRORA.DanteDotNet.Diagnostics
{
    using System.Collections.Generic;
    using System.ComponentModel.Composition;

    using PRIRORA.CmdInterp;
    using PRIRORA.DanteDotNet.Diagnostics;
    using PRIRORA.DanteDotNet.Diagnostics.Browsing;

    /// <summary>
    /// The browsing diags.
    /// </summary>
    [Export(typeof(ICommand))]
    internal sealed class BrowsingDiags : ICommand
    {
        /// <summary>
        /// The cmd level.
        /// </summary>
        private readonly CmdLevel cmdLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="BrowsingDiags"/> class.
        /// </summary>
        /// <param name="cmds">
        /// The browsing commands.
        /// </param>
        [ImportingConstructor]
        public BrowsingDiags([ImportMany] IEnumerable<Command> cmds)
        {
            // Builds one "Browsing" level holding every imported browsing command, so it appears
            // as a single submenu under the parent level.
            this.cmdLevel = new CmdLevel("Browsing", "Browsing commands");
            foreach (var cmd in cmds)
            {
                // Each command's Cmd is read once here, at composition time, so later changes to a
                // Cmd getter are not seen by this level.
                this.cmdLevel.AddCmd(cmd.Cmd);
            }
        }

        /// <summary>
        /// The add to level.
        /// </summary>
        /// <param name="level">
        /// The level.
        /// </param>
        public void AddToLevel(CmdLevel level)
        {
            // Adds the whole prebuilt level, not its individual commands, to the parent level.
            level.AddCmd(this.cmdLevel);
        }
    }
}
