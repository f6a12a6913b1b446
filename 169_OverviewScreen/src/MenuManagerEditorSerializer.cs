/*
 * Configures the networked assigner connection. The base is given the Tempest DSP location,
 * control and function dictionary sizes read from the ini file, and client connections to the
 * local configuration editor and the stage surface. A console-mode latency manager is passed only
 * when running on a console or pretending to be on one. The constructor then creates a
 * dictionary-size manager over this instance and makes the status bar the default message display.
 * It also forwards each assigner status event to the status bar.
 */
using PRIRORA.AssignerNetworked;
using PRIRORA.TalbeVik;
using PRIRORA.NetworkTypes;

using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtils;

using PRIRORA.StatusBarLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.TempestUtils;

namespace OverviewScreen {
    public class MenuManagerEditorSerializer : ConnectedAssigner, IReportsAssignerDictionarySizes {
        #region Private Data

        private readonly AssignerDictionarySizeManager dictionarySizeManager;

        #endregion Private Data

        #region Constructors

        public MenuManagerEditorSerializer() : base(ServerLocation.Tempest, ComponentType.Dsp,
            Singleton<HostNetworkInfo>.Instance, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
            AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
            ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole
                ? new AssignerLatencyManager(AssignerLatencyMode.ConsoleMode)
                : null, true, false, true,

            // Config Editor, Surface
            new ClientCreationInfo { ServerLocation = ServerLocation.Local, ServerNetworkComponentType = PRIRORA.NetworkDatabaseLib.NetworkComponentType.ConfigurationEditor},
            new ClientCreationInfo { ServerLocation = ServerLocation.Stage, ServerNetworkComponentType = PRIRORA.NetworkDatabaseLib.NetworkComponentType.Surface}
        ) {
            dictionarySizeManager = new AssignerDictionarySizeManager(this);

            // Called on the AssignerControl type rather than on this instance, so the default
            // reaches beyond this connection.
            PRIRORA.AssignerLib.AssignerControl.SetDefaultDefaultMessageDisplay(
                new StatusBarMessageDisplay());

            // Just send the message straight to the status bar
            AssignerStatusEvent += OnAssignerStatus;
        }

        #endregion Constructors

        #region Private Functions

        /// <summary>
        /// Static because it uses no instance state; it passes the event arguments to the status
        /// bar as they are.
        /// </summary>
        private static void OnAssignerStatus(object sender, MsgEventArgs e) {
            StatusBar.SendMessage(e);
        }

        #endregion Private Functions

        #region IReportsAssignerDictionarySizes Implementation

        /// <summary>
        /// Explicit interface implementations, reachable only through the interface, that return
        /// the base-class dictionary sizes.
        /// </summary>
        int IReportsAssignerDictionarySizes.GetControlDictionarySize() {
            return base.GetControlDictionarySize();
        }

        int IReportsAssignerDictionarySizes.GetFunctionDictionarySize() {
            return base.GetFunctionDictionarySize();
        }
        #endregion IReportsAssignerDictionarySizes Implementation
    }
}
