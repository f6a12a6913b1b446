/*
 * Groups every MEF-exported routing command under one "Routing" command level and attaches that
 * level to a parent level when asked. The importing constructor receives all exports and registers
 * each command's Cmd once, so the set is fixed at composition time.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    internal sealed class RoutingCommands : ICommand
    {
        private readonly CmdLevel l1 = new CmdLevel("Routing", "Routing commands");

        [ImportingConstructor]
        public RoutingCommands([ImportMany] IEnumerable<PRIRORA.DanteDotNet.Diagnostics.Routing.Command> commands)
        {
            foreach (var c in commands)
                l1.AddCmd(c.Cmd);
        }

        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(l1);
        }
    }
}
