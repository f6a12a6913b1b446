/*
 * Builds the connected assigner with a local server location and the meters display component
 * type. It passes a latency manager only on a console or when pretending to be on one. The
 * constructor routes assigner status messages to the status bar. The two size getters fulfil
 * IReportsAssignerDictionarySizes by delegating to the assigner's IAssignerInternals
 * implementation.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    /// <summary>
    /// Assigner for this app: dictionary sizes come from the ini file, and it connects as a client
    /// to the audio server, the internal front panel manager and the networked surface.
    /// </summary>
    public class MetersDisplayAssigner : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        private readonly AssignerDictionarySizeManager dictionarySizeManager;

        public MetersDisplayAssigner() :
            base(ServerLocation.Local, ComponentType.MetersDisplay, Singleton<HostNetworkInfo>.Instance,
                  AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                  AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                  ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new PRIRORA.AssignerLatencyManagerLib.AssignerLatencyManager() : null,
                  clientInfo: new[]
                  {
                     new ClientCreationInfo
                     {
                        ServerLocation = ServerLocation.AudioServer,
                        ServerNetworkComponentType = NetworkComponentType.LiveAudioServer
                     },
                     new ClientCreationInfo
                     {
                        ServerLocation = ServerLocation.FrontPanel,
                        ServerNetworkComponentType = NetworkComponentType.LiveFrontPanel
                     },
                     new ClientCreationInfo
                     {
                        ServerLocation = ServerLocation.ControlSurface,
                        ServerNetworkComponentType = NetworkComponentType.LiveControlSurface
                     }
                  })
        {
            // Created after the base constructor has finished, and given this assigner.
            dictionarySizeManager = new AssignerDictionarySizeManager(this);

            // Assigner controls without their own message display use the status bar by default.
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            AssignerStatusEvent += OnAssignerStatus;
        }

        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            // Each status message is forwarded to the status bar unchanged.
            StatusBar.SendMessage(e);
        }

        public int GetControlDictionarySize()
        {
            // The cast is needed: without it the call would bind to this same method and recurse
            // without end; the same holds in GetFunctionDictionarySize.
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }
    }
}
