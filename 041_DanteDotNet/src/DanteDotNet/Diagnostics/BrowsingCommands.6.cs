/*
 * Gathers every imported browsing Command into one "Browsing" command level when the object is
 * composed. AddToLevel then hangs that whole level under the parent level passed in, so the
 * browsing commands appear together as a group.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    sealed class BrowsingCommands : ICommand
    {
        readonly CmdLevel browsingLevel;

        [ImportingConstructor]
        public BrowsingCommands([ImportMany]IEnumerable<PRIRORA.DanteDotNet.Diagnostics.Browsing.Command> commands)
        {
            browsingLevel = new CmdLevel("Browsing", "Browsing commands");

            foreach (var command in commands)
                browsingLevel.AddCmd(command.Cmd);
        }

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(browsingLevel);
        }
    }
}
