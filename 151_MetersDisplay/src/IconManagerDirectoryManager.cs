/*
 * Runs the meters display assigner as a connected assigner at the meter display server. Its
 * dictionary sizes come from the INI file, and it opens client links to the MCCC assigner and the
 * MCCCStandBy meter stream. The constructor also routes assigner messages and status events to the
 * status bar and creates a dictionary size manager for this instance.
 */
using PRIRORA.AssignerNetworked;
using PRIRORA.AssignerLib;
using PRIRORA.TalbeVik;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.TempestUtils;
using PRIRORA.AssignerLatencyManagerLib;

namespace MetersDisplay
{

    public class IconManagerDirectoryManager : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        private readonly AssignerDictionarySizeManager m_dictionarySizeManager;

        public IconManagerDirectoryManager() : base(
            ServerLocation.MeterDisplayServer,
            ComponentType.MetersDisplayAssigner,
            Singleton<HostNetworkInfo>.Instance,
            AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
            AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
            ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new AssignerLatencyManager(AssignerLatencyMode.CoarseGrained) : null, false, false, true,
            new[]
            {
                new ClientCreationInfo { ServerLocation = ServerLocation.MCCC, ServerNetworkComponentType = PRIRORA.NetworkDatabaseLib.NetworkComponentType.Assigner },
                new ClientCreationInfo { ServerLocation = ServerLocation.MCCCStandBy, ServerNetworkComponentType = PRIRORA.NetworkDatabaseLib.NetworkComponentType.MeterStream }
            }
        )
        {
            // Created in the body because it needs the already-constructed base through this.
            m_dictionarySizeManager = new AssignerDictionarySizeManager(this);

            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            AssignerStatusEvent += OnAssignerStatus;

        }

        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            // Each status event goes to the status bar as received.
            StatusBar.SendMessage(e);

        }

        /// <summary>
        /// Explicit interface implementations forward to the base methods, so callers through the
        /// interface get the same sizes.
        /// </summary>
        int IReportsAssignerDictionarySizes.GetControlDictionarySize()
        {
            return base.GetControlDictionarySize();
        }

        int IReportsAssignerDictionarySizes.GetFunctionDictionarySize()
        {
            return base.GetFunctionDictionarySize();
        }
    }
}
