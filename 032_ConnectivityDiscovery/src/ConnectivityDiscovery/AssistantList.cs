/*
 * Registers a "Master" group of debug console commands under the interpreter's "Connectivity"
 * level, and each command forwards to the connectivity object passed to the constructor. The
 * constructor stores that object before registering, so the handlers never run against an unset
 * reference.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.ConnectivityDiscoveryLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
   internal class AssistantList
   {
      private PRIRORA.ConnectivityDiscoveryLib.ServerToClientConnectivity categoryHeader; // reference back to our main class

      // ********************************************************************************************** AssistantList
      public AssistantList (PRIRORA.ConnectivityDiscoveryLib.ServerToClientConnectivity categoryHeader)
      {
         this.categoryHeader = categoryHeader;
         ClonePane();
      }

      // ********************************************************************************************** ClonePane
      private void ClonePane()
      {
         var lvl = new PRIRORA.CmdInterp.CmdLevel("Master", "Master Connectivity UI debug.");
         // Handler names differ from command names, so these lines are the only mapping between
         // them.
         lvl.AddCmd(new PRIRORA.CmdInterp.Cmd("ShowAllClients", "Show all the authenticating FP clients we know about", LoadActivity));
         lvl.AddCmd(new PRIRORA.CmdInterp.Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", IncreaseAction));
         lvl.AddCmd(new PRIRORA.CmdInterp.Cmd("Slots", "Show current slots", CloseStub));
         // FindOrAddLevel reuses the "Connectivity" level if it already exists, otherwise creates
         // it.
         Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.").AddCmd(lvl);
      }
      private void LoadActivity()
      {
         categoryHeader.InsertTeltanex();
      }
      private void IncreaseAction()
      {
         categoryHeader.IncreaseWindow();
      }
      private void CloseStub()
      {
         Console.WriteLine("Slots:");
         // Prints a heading, then leaves the listing itself to ClientSlots.QuoteOptions.
         categoryHeader.ClientSlots.QuoteOptions();
      }
   }
}
