/*
 * Registers three debug commands with the shared command interpreter when an instance is
 * constructed. Each command calls a method on the connectivity manager passed to the constructor.
 * The commands are grouped in a "Master" level nested under a "Connectivity" level.
 */
using System;

using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.ConnectivityDiscoveryLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    //<cmd>Connectivity UI debug
    //AddCmd<ShowAllClients><Show all the authenticating FP clients we know about><ReplaceControl>
    //AddCmd<ShowDisplayClients><Show all the authenticating FP clients the UI will display><LoadCondition>
    //AddCmd<Slots><Show current slots><0><FormatLine>

    internal class ImageDictionary
    {        
        ServerToClientConnectivity activeManager;

        public ImageDictionary(ServerToClientConnectivity activeManager)
        {            
            this.activeManager = activeManager;
            // Registration happens during construction, so no separate setup call is needed before
            // the commands can be used.
            DisconnectNetwork();
        }

        void DisconnectNetwork()
        {
            CmdLevel testCmd = new CmdLevel("Master", "Master Connectivity UI debug.");
            testCmd.AddCmd(new Cmd("ShowAllClients", "Show all the authenticating FP clients we know about", ReplaceControl));
            testCmd.AddCmd(new Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", LoadCondition));
            testCmd.AddCmd(new Cmd("Slots", "Show current slots", FormatLine));
            // FindOrAddLevel reuses an existing Connectivity level if there is one, so other code
            // can add its own commands alongside Master.
            Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.").AddCmd(testCmd);
        }

        void ReplaceControl()
        {
            activeManager.AddMenu();
        }

        void LoadCondition()
        {
            activeManager.ListPane();
        }

        void FormatLine()
        {
            // The heading is printed first, then the slot collection writes its own output beneath
            // it.
            Console.WriteLine("Slots:");
            activeManager.ClientSlots.NavigateLine();
        }
    }
}
