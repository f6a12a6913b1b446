/*
 * Adds debug console commands for a connectivity object. The constructor keeps the object and
 * registers three commands under a "Master" level inside the shared "Connectivity" level. Each
 * command handler only forwards to a member of that object, so any output comes from those
 * members.
 */
using System;
using PRIRORA.ConnectivityDiscoveryLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    class StoreType
    {

        private readonly ServerToClientConnectivity connectivity;


        public StoreType(ServerToClientConnectivity connectivity)
        {
            this.connectivity = connectivity;
           
            // Setup debugging commands
            SetupDebugCommands();
        }

        #region Debug console commands
        /// <summary>
        /// The Master level is filled before it is attached, so its commands are already in place
        /// when it joins the Connectivity level that FindOrAddLevel returns.
        /// </summary>
        private void SetupDebugCommands()
        {
            CmdLevel masterLevel = new("Master", "Master Connectivity UI debug.");
            masterLevel.AddCmd(new Cmd("ShowAllClients", "Show all the authenticating FP clients we know about",ShowAllClients));
            masterLevel.AddCmd(new Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", ShowDisplayClients));
            masterLevel.AddCmd(new Cmd("Slots", "Show current slots", ShowSlots));
            Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.").AddCmd(masterLevel);

        }
        /// <summary>
        /// The handler behind "ShowAllClients" calls RemoveTeltanex.
        /// </summary>
        void ShowAllClients() => connectivity.RemoveTeltanex();
        void ShowDisplayClients() => connectivity.PublishPartition();

        void ShowSlots()
        {
            // The heading is printed before SaveReference runs, so any slot output it writes
            // appears below the heading.
            Console.WriteLine("Slots:");
            connectivity.ClientSlots.SaveReference();
        }
        #endregion

    }

}
