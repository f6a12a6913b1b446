/*
 * Configures the tablet bridge's connected assigner. It identifies as TabletBridge, reads both
 * dictionary sizes from the ini file, creates a latency manager only on a real or pretended
 * console, and sets up clients for the audio server, front panel and meter data manager. Assigner
 * status events are forwarded to the status bar. The two size getters expose the
 * IAssignerInternals values through IReportsAssignerDictionarySizes.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;

namespace PRIRORA.LiveTabletBridge
{
    class LiveTabletBridgeAssigner : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        private readonly AssignerDictionarySizeManager m_dictionarySizeManager;

        /// <summary>
        /// When neither ProcessUtil.IsOnAConsole nor PretendOnAConsole is true, null is passed in
        /// place of a latency manager.
        /// </summary>
        public LiveTabletBridgeAssigner() 
            // Constructor for ConnectedAssigner(serverLocation, assignerType, controlDictSize,
            //                                   functionDictSize, assignerLatencyManager, isReal, 
            //                                   consoleMustExist, serverTcpConnectOwnId, serverConnectToWhoms,
            //                                   readOnly, useFixedIds)
            : base(ServerLocation.TabletBridge,
                   ComponentType.TabletBridge,
                   Singleton<HostNetworkInfo>.Instance,
                   AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                   AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                   (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
                    ? new AssignerLatencyManagerLib.AssignerLatencyManager(AssignerLatencyMode.Normal)
                    : null, // Live Tablet Bridge always talks to data output
                   true, // Live Tablet Bridge talks to the Nexus AS IF it was the UI
                   false, // Live Tablet Bridge can start at any time after the console has started
                   true, // live tablet bridge server socket cannot function before the console has started
                   new ClientCreationInfo[]
                   {
                       new ClientCreationInfo
                       {
                           // Each entry pairs a ServerLocation with the NetworkComponentType
                           // expected there. Supporting another peer means adding another entry of
                           // the same shape.
                           ServerLocation = ServerLocation.AudioServer,
                           ServerNetworkComponentType = NetworkComponentType.LiveAudioServer,
                       },
                       new ClientCreationInfo
                       {
                           ServerLocation = ServerLocation.FrontPanel,
                           ServerNetworkComponentType = NetworkComponentType.LiveFrontPanel
                       },
                       new ClientCreationInfo
                       {
                           ServerLocation = ServerLocation.MeterDataManager,
                           ServerNetworkComponentType = NetworkComponentType.LiveMeterDataManager
                       },
                   })
        {
            // Created after the base constructor has finished, so the manager receives a fully
            // built assigner.
            m_dictionarySizeManager = new AssignerDictionarySizeManager(this);

            // This is a static call on AssignerControl, so it is not tied to this instance.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

            AssignerStatusEvent += HandleAssignerStatusEvent;
        }

        /// <summary>
        /// Static, so no instance state is involved; each status message is passed unchanged to
        /// StatusBar.
        /// </summary>
        private static void HandleAssignerStatusEvent(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        /// <summary>
        /// The cast reaches the IAssignerInternals member. An unqualified call here would resolve
        /// to this method and recurse. The same holds for GetFunctionDictionarySize.
        /// </summary>
        public int GetControlDictionarySize()
        {
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }
    }
}
