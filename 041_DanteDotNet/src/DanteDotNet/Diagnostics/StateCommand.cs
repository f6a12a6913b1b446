/*
 * Prints the domain handler's current State through the State command, using the state's string
 * form.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Domains;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    internal sealed class StateCommand : Command
    {
        public StateCommand()
        {
        }

        public override Cmd Cmd => new Cmd("State", "Show state of domain handler", AttachCommand);

        private void AttachCommand()
        {
            Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
        }
    }
}
