/*
 * Configures the assigner for the meters display. It registers as a Library-located MetersDisplay
 * component and sizes its control and function dictionaries from ini settings. It auto-connects to
 * the Main host and to the Wsm meters display server, and forwards its status messages to the
 * status bar.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkUtils;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    public class MetersDisplayAssigner : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        private readonly AssignerDictionarySizeManager dictionarySizeManager;

        /// <summary>
        /// A latency manager is passed to the base only when the process runs on a console or
        /// pretends to be on one; otherwise the base receives null.
        /// </summary>
        public MetersDisplayAssigner() : base(ServerLocation.Library, ComponentType.MetersDisplay,
            Singleton<HostNetworkInfo>.Instance, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
            AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
            ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole
                ? new AssignerLatencyManager()
                : null,
            false, false, true,
            autoConnectComponents: new[]
            {
                new ClientCreationInfo
                {
                    ServerLocation = ServerLocation.Main,
                    ServerNetworkComponentType = NetworkComponentType.TempestHost
                },
                new ClientCreationInfo
                {
                    ServerLocation = ServerLocation.Wsm,
                    ServerNetworkComponentType = NetworkComponentType.MetersDisplayServer
                }
            })
        {
            dictionarySizeManager = new AssignerDictionarySizeManager(this);
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            // Every assigner status event is handed straight to StatusBar.SendMessage with its
            // original event arguments.
            AssignerStatusEvent += OnAssignerStatus;
        }

        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        /// <summary>
        /// Explicit interface implementations cannot be reached by simple name, so these calls
        /// resolve to the class's other methods of the same name rather than recursing.
        /// </summary>
        int IReportsAssignerDictionarySizes.GetControlDictionarySize()
        {
            return GetControlDictionarySize();
        }

        int IReportsAssignerDictionarySizes.GetFunctionDictionarySize()
        {
            return GetFunctionDictionarySize();
        }
    }
}
