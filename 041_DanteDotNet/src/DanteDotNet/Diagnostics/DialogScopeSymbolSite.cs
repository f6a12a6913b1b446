/*
 * Adds a domain command that reads the State of DanteAPI.DomainHandler at the moment the command
 * runs and writes it to the console.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.DanteDotNet;

namespace PRIRORA.DanteDotNet.Diagnostics
{
    sealed class DialogScopeSymbolSite : PRIRORA.DanteDotNet.Diagnostics.Domains.Command
    {
        public DialogScopeSymbolSite()
        {
        }

        public override Cmd Cmd
        {
            get
            {
                return new Cmd("State", "Show state of domain handler", ShowState);
            }
        }

        void ShowState()
        {
            Console.WriteLine("State is: {0}", DanteAPI.DomainHandler.State);
        }
    }
}
