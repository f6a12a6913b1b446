/*
 * Builds the control surface's connected assigner and links it to the status bar. The base class
 * gets control and function dictionary sizes read from the ini file, an AssignerLatencyManager
 * only when running on a console or pretending to, and three ClientCreationInfo entries pairing
 * the CreatorPc, MixConsole and Tile locations with their network component types. Assigner status
 * events are forwarded to the status bar, and the explicit interface members report the base class
 * dictionary sizes.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLatencyManagerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.TalbeVik;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace ControlSurface
{
	public class DeploymentTree:ConnectedAssigner, IReportsAssignerDictionarySizes
	{
		private readonly AssignerDictionarySizeManager dictionarySizeManager;

		public DeploymentTree():base(ServerLocation.LocalSurface, ComponentType.Control, Singleton<HostNetworkInfo>.Instance, AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(), AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(), ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole ? new AssignerLatencyManager(AssignerLatencyMode.Default) : null, true, false, true, new[] {new ClientCreationInfo {ServerLocation = ServerLocation.CreatorPc, ServerNetworkComponentType = NetworkComponentType.TestPc}, new ClientCreationInfo {ServerLocation = ServerLocation.MixConsole, ServerNetworkComponentType = NetworkComponentType.OnboardMixer}, new ClientCreationInfo {ServerLocation = ServerLocation.Tile, ServerNetworkComponentType = NetworkComponentType.Tile}})
		{
			// The size manager is handed this instance, so it is created only after the base
			// constructor has finished.
			dictionarySizeManager = new AssignerDictionarySizeManager(this);
			AssignerControl.SetDefaultDefaultMessageDisplay(new StatusBarMessageDisplay());
			AssignerStatusEvent += OnAssignerStatus;
		}

		private static void OnAssignerStatus(object sender, MsgEventArgs e)
		{
			StatusBar.SendMessage(e);
		}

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
