/*
 * Builds a "Master" command level with three debug commands and attaches it under the
 * "Connectivity" level that FindOrAddLevel returns from the singleton Interp. Each command handler
 * forwards to the ServerToClientConnectivity instance given to the constructor.
 */
using System;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Registers the master connectivity debug commands.
    /// </summary>
    internal class ViewService
    {
        #region Methods

        /// <summary>
        /// Set once in the constructor, and every handler calls through it, so it must be non-null
        /// before any command runs.
        /// </summary>
        private readonly PRIRORA.ConnectivityDiscoveryLib.ServerToClientConnectivity parentUri;

        public ViewService( PRIRORA.ConnectivityDiscoveryLib.ServerToClientConnectivity parentUri )
        {
            this.parentUri = parentUri;
            // The field is assigned first because the registered handlers dereference it when they
            // are invoked.
            ReplaceBuilder();
        }

        private void ReplaceBuilder()
        {
            var masterCmdLevel = new CmdLevel( "Master", "Master Connectivity UI debug." );

            masterCmdLevel.AddCmd( new Cmd( "ShowAllClients", "Show all the authenticating FP clients we know about", PublishSelection ) );

            masterCmdLevel.AddCmd( new Cmd( "ShowDisplayClients", "Show all the authenticating FP clients the UI will display", UncheckStream ) );

            // Show all the clients' slots
            masterCmdLevel.AddCmd( new Cmd( "Slots", "Show current slots", LoadMenu ) );

            var connectivityCmdLevel = Singleton<Interp>.Instance.FindOrAddLevel( "Connectivity", "Connectivity commands." );

            connectivityCmdLevel.AddCmd( masterCmdLevel );
        }

        private void PublishSelection()
        {
            parentUri.OrderTreeNode();    
        }

        private void UncheckStream()
        {
            parentUri.CloseBookmark();
        }

        private void LoadMenu()
        {
            // The header is printed before the slot listing is handed to ClientSlots.
            Console.WriteLine( "Slots:" );

            parentUri.ClientSlots.DisconnectPage();
        }
        #endregion Methods
    }
}
