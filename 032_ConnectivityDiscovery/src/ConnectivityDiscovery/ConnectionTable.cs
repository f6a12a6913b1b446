using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.ConnectivityDiscoveryLib;
using System;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    /// <summary>
    /// Registers the connectivity debug commands.
    /// </summary>
    internal class ConnectionTable
    {
        #region Private Data

        // Local data.
        private readonly ServerToClientConnectivity OutputID;
        #endregion

        #region Constructors


        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="outputID"></param>
        public ConnectionTable(ServerToClientConnectivity outputID)
        {
            // The field is assigned before ExtractControl runs, so the registered handlers always
            // see a non-null reference when invoked later.
            OutputID = outputID;

            // Command registration.
            ExtractControl();
        }
        #endregion

        #region Private Methods


        /// <summary>
        /// Builds the commands relating to this class.
        /// </summary>
        private void ExtractControl()
        {
            // Handlers are bound to this instance, so the commands keep it alive for the lifetime
            // of the interpreter.
            var master = new CmdLevel("Master", "Master Connectivity UI debug.");
            master.AddCmd(new Cmd("ShowAllClients", "Show all the authenticating FP clients we know about", EnableQueue));
            master.AddCmd(new Cmd("ShowDisplayClients", "Show all the authenticating FP clients the UI will display", InsertXmlFile));
            master.AddCmd(new Cmd("Slots", "Show current slots", BatchBuildMemory));
            // FindOrAddLevel lets several classes share the "Connectivity" level; registering
            // twice would add a second "Master" level under it.
            var top = Singleton<Interp>.Instance.FindOrAddLevel("Connectivity", "Connectivity commands.");
            top.AddCmd(master);
        }
        #endregion

        #region Command Handlers

        /// <summary>
        /// Shows all the known clients.
        /// </summary>
        private void EnableQueue()
        {
            OutputID.ExtractBuilder();
        }

        /// <summary>
        /// Shows the clients the UI will display.
        /// </summary>
        private void InsertXmlFile()
        {
            OutputID.TestEmulator();
        }

        /// <summary>
        /// Shows the current slot list.
        /// </summary>
        private void BatchBuildMemory()
        {
            Console.WriteLine("Slots:");
            // The heading is written before SortStream, which is expected to print the slot
            // entries after it.
            OutputID.ClientSlots.SortStream();
        }
        #endregion
    }
}
