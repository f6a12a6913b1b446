/*
 * Gathers the Cmd of every imported Command into one "Browsing" command level when constructed,
 * and AddToLevel attaches that whole level beneath whatever level the caller passes, so all
 * browsing commands appear under it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Browsing;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    internal sealed class BrowsingCommands : ICommand
    {
        private readonly CmdLevel browsingLevel;

        [ImportingConstructor]
        public BrowsingCommands([ImportMany] IEnumerable<Command> commands)
        {
            browsingLevel = new CmdLevel("Browsing", "Browsing commands");

            foreach (var command in commands)
            {
                browsingLevel.AddCmd(command.Cmd);
            }
        }

        public void AddToLevel(CmdLevel level)
        {
            level.AddCmd(browsingLevel);
        }
    }
}
