/*
 * A networked assigner for the small-screen component that also reports its control and function
 * dictionary sizes. The base is configured with both sizes read from the ini file and with a
 * server that starts with a sync context but no TCP endpoint. It also gets clients for the control
 * surface, audio server and front panel. The constructor then wraps the assigner in a size
 * manager, makes status-bar display the default message display, and forwards assigner status
 * events to the status bar.
 */
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils;
using PRIRORA.AssignerNetworked;
using PRIRORA.TalbeVik;

namespace PRIRORA.SmallScreen
{
    public class SmallScreenAssigner:ConnectedAssigner, IReportsAssignerDictionarySizes
    {

        private readonly AssignerDictionarySizeManager dictionarySizeManager;
        /// <summary>
        /// A latency manager is created only on a console, real or pretended, and null is passed
        /// otherwise.
        /// </summary>
        public SmallScreenAssigner():base(ServerLocation.SmallScreen,
            ComponentType.SmallScreen, Singleton<HostNetworkInfo>.Instance, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
            AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
            ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new PRIRORA.AssignerLatencyManagerLib.AssignerLatencyManager() : null,
            startServer:true,
            serverHasTcpEndpoint:false,
            createSyncContextForServer:true,
            clientInfo:new []{
                new ClientCreationInfo{ServerLocation = ServerLocation.ControlSurface, // Allows us to talk to zen
                    ServerNetworkComponentType = NetworkComponentType.LiveControlSurface},
                new ClientCreationInfo{ServerLocation =  ServerLocation.AudioServer, 
                    ServerNetworkComponentType = NetworkComponentType.LiveAudioServer},
                new ClientCreationInfo{ServerLocation =  ServerLocation.FrontPanel, 
                    ServerNetworkComponentType = NetworkComponentType.LiveFrontPanel}
        })
        {
            // Created inside the constructor, after the base has been configured, and handed this
            // instance.
            dictionarySizeManager = new AssignerDictionarySizeManager(this);
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            AssignerStatusEvent += OnAssignerStatus;
        }
        
        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            // Static handler: every status message raised by the assigner is passed straight to
            // the status bar.
            StatusBar.SendMessage(e);
        }


        public int GetControlDictionarySize()
        {
            // Reads the size through this object's own IAssignerInternals implementation and
            // exposes it through IReportsAssignerDictionarySizes.
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }
    }
}
