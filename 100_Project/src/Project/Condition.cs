using System.Diagnostics;
using ConnectivityDiscovery;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen;

namespace Project
{
    /// <summary>
    /// Handles the status display functions on the XMC-FEM's front panel.
    /// This uses ugly graphical representations (3+ terminal function blocks) since the
    /// front panel display is a simple 8-Bar LED array.
    /// </summary>
    internal class Condition
    {
        #region Fields

        private static readonly SeverityTraceSource childHandler = new SeverityTraceSource("FrontPanelStatusHandler",
            SourceLevels.Warning);

        private bool sessionPosition;
        private OptionsService idInstance;

        #endregion

        #region Constructor

        /// <summary>
        ///     Attaches event handlers to the other small functions we require to know about.
        /// </summary>
        public Condition()
        {
            // Changes in audio server connectivity
            Singleton<ClientResolver>.Instance.Server.DisableNode.namesList += DisconnectServer;

            // Changes in ICP client connection status
            Singleton<ClientResolver>.Instance.Server.DisableNode.firstVersion += AttachAssistant;

            // Changes in ICP server connection status
            Singleton<ClientResolver>.Instance.Server.DisableNode.nameLength += RebuildStore;

            // Changes in Ethernet network connection mode
            Singleton<StubSerializer>.Instance.DisposeNode(SearchServer);
        }

        #endregion

        #region Private Methods

        /// <summary>
        ///     Handler for client mode readvertisement changes
        /// </summary>
        /// <param name="childHandler">Indicates advertising mode</param>
        private void SearchServer(OptionsService childHandler)
        {
            idInstance = childHandler;

            // Only want to indicate REMOTE ERROR for single client mode.
            OrderDisk();
        }

        /// <summary>
        ///     Manages the XMC-FEM front panel connectivity changed light.
        /// </summary>
        private void OrderDisk()
        {
            if (idInstance == OptionsService.SingleClient && !sessionPosition)
            {
                // Indicate there is no connection to audio server
                Singleton<ClientResolver>.Instance.Server.UnregisterProcess();
            }
        }

        /// <summary>
        ///     Event handler for server connection state change events.
        /// </summary>
        /// <param name="childHandler"></param>
        /// <param name="sessionPosition">EventArgs including the new connection state</param>
        private void RebuildStore(object childHandler, RegistryHelper sessionPosition)
        {
            if (sessionPosition.Details.TagName == "FrontPanel0")
            {
                // Default system to ICP offline
                // Routines we call should figure out if front panel hardware is present
                this.sessionPosition = false;
                OrderDisk();
            }
        }

        /// <summary>
        ///     Event handler for client connection state change events.
        /// </summary>
        /// <param name="childHandler"></param>
        /// <param name="sessionPosition">EventArgs including the new connection state</param>
        private void AttachAssistant(object childHandler, RegistryHelper sessionPosition)
        {
            if (sessionPosition.Details.TagName == "FrontPanel0")
            {
                // Front panel is connected
                this.sessionPosition = true;
            }
        }

        /// <summary>
        ///     Event handler for TCP client connectivity change events.
        ///     This gets called any time a client (remote GUI instance) connects to or disconnects from the audio server.
        /// </summary>
        /// <param name="childHandler">Ignored</param>
        /// <param name="sessionPosition">Event arguments including the server connection state</param>
        private void DisconnectServer(object childHandler, RegistryHelper sessionPosition)
        {
            Condition.childHandler.TraceEvent(TraceEventType.Verbose, 0, "OnProxyClientStateChanged: client details={0} ",
                sessionPosition.Details);

            var e =
                Singleton<ClientResolver>.Instance.Server.DisableNode.UnregisterProcess(
                    sessionPosition.Details.TagName);
            if (e != null && e.DisableNode == ClientState.Connected && e.CloseConfig && !e.InSyncWithLoadedData)
            {
                Condition.childHandler.TraceEvent(TraceEventType.Verbose, 0,
                    "OnProxyClientStateChanged: restoring client {0} ", e);
                Singleton<ClientResolver>.Instance.Server.UncheckAddin(e);
            }
        }
        #endregion
    }
}
