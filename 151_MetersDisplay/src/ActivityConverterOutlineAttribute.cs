/*
 * Sets up the local assigner component that also reports its dictionary sizes. The constructor
 * hands the base class the control and function dictionary sizes read from the ini file, two
 * connections (an in-process GUI and a remote Changer), and a latency manager only when the
 * process is on a console or pretends to be. After the base constructor runs, it creates the size
 * manager, makes a status-bar display the default message display, and forwards assigner status
 * events to the status bar. Both size getters delegate to the base class's IAssignerInternals
 * members.
 */
using System.Runtime.Remoting.Messaging;
using System.Windows;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerNetworked;
using Options;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.TalbeVik;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace MetersDisplay
{
    /// <summary>
    ///     The Assigner.
    /// </summary>
    public class ActivityConverterOutlineAttribute : ConnectedAssigner,
                                                 IReportsAssignerDictionarySizes
    {

        private readonly AssignerDictionarySizeManager dictionarySizeManager;

        /// <summary>
        /// Off a console, the latency manager argument is null, so latency measurement is only set
        /// up in console runs.
        /// </summary>
        public ActivityConverterOutlineAttribute()
            : base(ServerLocation.Local,
                   ComponentType.Assigner,
                   Singleton<PRIRORA.NetworkUtils.HostNetworkInfo>.Instance,
                   AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                   AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                   ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole
                                ? new AssignerLatencyManager(AssignerLatencyMode.LatencyMeasurementMode)
                                : null,
                   supportHelpLogging: false,
                   neverAutoRunIfFlagged: false,
                   canBeDisconnectedInBackgroud: true,
                   componentsWeConnectTo:
                       new[]
                       {
                           new ClientCreationInfo
                           {
                               ServerLocation = ServerLocation.InProcess,
                               ServerNetworkComponentType = PRIRORA.NetworkDatabaseLib.NetworkComponentType.GUI
                           },
                           new ClientCreationInfo
                           {
                               ServerLocation = ServerLocation.Remote,
                               ServerNetworkComponentType = PRIRORA.NetworkDatabaseLib.NetworkComponentType.Changer
                           }
                       })
        {
            // This runs only after the base constructor has finished, because the size manager is
            // given this instance.
            dictionarySizeManager = new AssignerDictionarySizeManager(this);

            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

            // The handler is static, so the subscription holds no reference to this instance.
            AssignerStatusEvent += OnAssignerStatus;
        }

        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        public int GetControlDictionarySize()
        {
            // The cast to IAssignerInternals reaches the base member, which this public method
            // then exposes through IReportsAssignerDictionarySizes.
            return ((IAssignerInternals) this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            return ((IAssignerInternals) this).GetFunctionDictionarySize();
        }
    }
}
