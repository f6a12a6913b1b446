/*
 * Registers a "Master" debug command level under the "Connectivity" level of the shared command
 * interpreter, with three commands whose handlers all act on the one ServerToClientConnectivity
 * passed to the constructor. Each handler hands straight off to that object: ShowAllClients calls
 * ClearStore, ShowDisplayClients calls ClearView, and Slots prints a heading, then calls
 * ChangeVector on ClientSlots.
 */
using System;
using PRIRORA.UtilsLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.CmdInterp;
using PRIRORA.StatusBarLib;
using PRIRORA.ConnectivityDiscoveryLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
	class DirectorySite
	{
		public DirectorySite(ServerToClientConnectivity queryHeader)
        {
            // Stored before the commands are registered, so the handlers have the connection
            // object whenever they are invoked.
            this.queryHeader = queryHeader;
			FindStore();
		}

        
		#region - Store -----------------------------------------------------

        private readonly ServerToClientConnectivity queryHeader;

		void FindStore()
		{
            CmdLevel level = new CmdLevel("Master", "Master Connectivity UI debug.");
            level.AddCmd(new Cmd("ShowAllClients", "Show all the authenticating FP clients we know about", BuildAssistant));
            level.AddCmd(new Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", FreeCondition));
            level.AddCmd(new Cmd("Slots", "Show current slots", ConnectEmulator));
            // Finds or creates the "Connectivity" level and nests Master inside it, so these
            // commands sit one level below it.
            Singleton<Interp>.Instance.FindOrAddLevel(
                            "Connectivity",
                            "Connectivity commands.").AddCmd(level);
		}
		#endregion - Store --------------------------------------------------

		#region - Commands --------------------------------------------------

        void BuildAssistant()
        {
            queryHeader.ClearStore();
        }

	    void FreeCondition()
        {
            queryHeader.ClearView();
        }

        void ConnectEmulator()
        {
            Console.WriteLine("Slots:");
            queryHeader.ClientSlots.ChangeVector();
        }

		#endregion - Commands -----------------------------------------------
	}
}
