/*
 * Connects the meter display control component, running at the local server location, to the
 * assigner network. The constructor reads the dictionary sizes from the ini file and adds a
 * latency manager only on a real or pretended console. It sets up clients for the Master and
 * MultiTouch servers and forwards assigner status messages to the status bar.
 */
using PRIRORA.AssignerLatencyManagerLib;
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
    public class BuilderAttributeActivityQueue : ConnectedAssigner, IReportsAssignerDictionarySizes
    {
        private readonly AssignerDictionarySizeManager m_dictionarySizeManager;

        /// <summary>
        /// The latency argument is null unless the process is on a console or pretends to be on
        /// one.
        /// </summary>
        public BuilderAttributeActivityQueue()
            : base(ServerLocation.Local, ComponentType.MeterDisplayControl, Singleton<HostNetworkInfo>.Instance, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(), AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(), ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new AssignerLatencyManager(AssignerLatencyMode.WorkOnEmpty) : null, false, false, true, new[] { new ClientCreationInfo { ServerLocation = ServerLocation.Master, ServerNetworkComponentType = NetworkComponentType.MultiClassServer }, new ClientCreationInfo { ServerLocation = ServerLocation.MultiTouch, ServerNetworkComponentType = NetworkComponentType.MultiTouch } })
        {
            m_dictionarySizeManager = new AssignerDictionarySizeManager(this);

            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());

            AssignerStatusEvent += OnAssignerStatus;
        }

        private static void OnAssignerStatus(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        public int GetControlDictionarySize()
        {
            // Calls through IAssignerInternals to reach the base count and exposes it as the
            // public reporting member.
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }
    }
}
