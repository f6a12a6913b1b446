/*
 * Builds a "Master" debug command level with three commands and nests it under the shared
 * interpreter's "Connectivity" level; each command calls into the connectivity object passed to
 * the constructor.
 */
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.CmdInterp;
using System;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    class PaneStack
    {
        private readonly ServerToClientConnectivity handlerCount;
        
        public PaneStack(ServerToClientConnectivity handlerCount)
        {
            // Assigned before the commands are registered, so the handlers always have the field
            // set when they run.
            this.handlerCount = handlerCount;
            ClearServer();
        }

        private void ClearServer()
        {
            /// Add commands associated specifically with Authentication.
            CmdLevel authLevel = new CmdLevel("Master", "Master Connectivity UI debug.");

            authLevel.AddCmd(new Cmd("ShowAllClients", "Show all the authenticating FP clients we know about", AttachConnection));
            authLevel.AddCmd(new Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", DeployControl));
            authLevel.AddCmd(new Cmd("Slots", "Show current slots", PublishGroup));

            // The Master level only becomes reachable once it is attached to this level.
            CmdLevel connLevel = Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.");
            connLevel.AddCmd(authLevel);
        }

        private void AttachConnection()
        {
            handlerCount.ResolvePartition();
        }

        private void DeployControl()
        {
            handlerCount.ShowActivator();
        }

        private void PublishGroup()
        {
            // Prints a header, then hands the rest of the output to ClientSlots.RemoveDrive.
            Console.WriteLine("Slots:");
            handlerCount.ClientSlots.RemoveDrive();
        }
    }
}
