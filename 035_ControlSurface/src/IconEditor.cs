/*
 * Defines the assigner for the control surface process. It is a ConnectedAssigner hosted at
 * ServerLocation.LHP that creates clients for three servers, sends its status events to the status
 * bar, and answers dictionary-size queries through its IAssignerInternals side.
 * LiveControlSurfaceApp builds it in its "Assigner" init step.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace ControlSurface
{
	public class IconEditor : ConnectedAssigner, IReportsAssignerDictionarySizes
	{
		private readonly AssignerDictionarySizeManager dictionarySizeManager;

        /// <summary>
        /// Both dictionary sizes are read from the ini file before the base constructor runs. A
        /// latency manager with latency disabled is passed only when on a console or pretending to
        /// be on one; otherwise null is passed.
        /// </summary>
        public IconEditor() : base(ServerLocation.LHP, ComponentType.ControlSurface, Singleton<HostNetworkInfo>.Instance, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(), AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(), ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new AssignerLatencyManager( AssignerLatencyMode.LatencyDisabled ) : null, true, false, true, new ClientCreationInfo[]
        {
	        new ClientCreationInfo() { ServerLocation = ServerLocation.Console, ServerNetworkComponentType = NetworkComponentType.ControlSurface },
	        new ClientCreationInfo() { ServerLocation = ServerLocation.PreviewSurface, ServerNetworkComponentType = NetworkComponentType.PreviewSurface },
	        new ClientCreationInfo() { ServerLocation = ServerLocation.RHP, ServerNetworkComponentType = NetworkComponentType.TempestConsole }
        })
        {
            // This is built after the base constructor has finished, so it receives a fully
            // constructed assigner.
            dictionarySizeManager = new AssignerDictionarySizeManager(this);
            AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
            AssignerStatusEvent += OnAssignerStatusEvent;
        }

        private static void OnAssignerStatusEvent(object sender, MsgEventArgs e)
        {
            StatusBar.SendMessage(e);
        }

        #region IReportsAssignerDictionarySizes

        public int GetControlDictionarySize()
        {
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }

        public int GetFunctionDictionarySize()
        {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }

        #endregion
    }
}
