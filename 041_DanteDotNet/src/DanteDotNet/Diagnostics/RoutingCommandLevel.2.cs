/*
 * Gathers every MEF-exported Command into one "Routing" command level, and adds that level as a
 * single entry to whatever parent level it is given.
 */
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet.Diagnostics;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    [Export(typeof(ICommand))]
    internal sealed class RoutingCommandLevel : ICommand
    {
        private readonly CmdLevel routingLevel = new CmdLevel("Routing", "Routing commands");

        [ImportingConstructor]
        public RoutingCommandLevel([ImportMany] IEnumerable<Command> commands)
        {
            // Each Cmd property is read once here, so the level keeps the objects built at
            // composition time.
            foreach (Command command in commands)
                routingLevel.AddCmd(command.Cmd);
        }

        void ICommand.AddToLevel(CmdLevel level)
        {
            level.AddCmd(routingLevel);
        }
    }
}
