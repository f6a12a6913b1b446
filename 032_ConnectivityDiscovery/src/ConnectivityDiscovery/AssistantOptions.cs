/*
 * Registers a "Master" group of console debug commands under the "Connectivity" command level, and
 * each command forwards to the ServerToClientConnectivity instance passed to the constructor.
 * Commands are published from the constructor, so they exist as soon as an instance is created.
 */
using System;

using PRIRORA.CmdInterp;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkServiceManager;
using PRIRORA.NetworkAuthentication;

using PRIRORA.UtilsLib;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerService;

namespace PRIRORA.ConnectivityDiscoveryLib
{
	internal class AssistantOptions
	{
		private readonly ServerToClientConnectivity wrapperLength;

		public AssistantOptions(ServerToClientConnectivity wrapperLength)
		{
			// Stored before publishing because every registered handler calls through this field.
			this.wrapperLength = wrapperLength;

            // Add Commands to Console
            PublishAssistant();
		}

        private void PublishAssistant()
        {
            // Add Current level
            CmdLevel debugLevel = new CmdLevel("Master", "Master Connectivity UI debug.");
            debugLevel.AddCmd(new Cmd("ShowAllClients", "Show all the authenticating FP clients we know about", new CmdDelegate(DeleteStore)));
            debugLevel.AddCmd(new Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", new CmdDelegate(AttachDialog)));
            debugLevel.AddCmd(new Cmd("Slots", "Show current slots", new CmdDelegate(DeployCommand)));
            // Nests the Master level under the "Connectivity" level, which is looked up by name or
            // created, so several registrations can share it.
            Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.").AddCmd(debugLevel);
        }

        private void DeleteStore()
        {
            wrapperLength.FormatVector();
        }

        private void AttachDialog()
        {
            wrapperLength.ResolveSymbol();
        }

        private void DeployCommand()
        {
            // The header is printed here, and the slot listing itself is left to ClientSlots.
            Console.WriteLine("Slots:");
            wrapperLength.ClientSlots.InsertBuilder();
        }

	}
}
